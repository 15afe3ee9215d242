// A plain stand-in for BTCPay Server, the host that loads the plugin: its event bus and plugin base class.
using Microsoft.Extensions.DependencyInjection;

namespace BTCPayServer
{
    public class EventAggregator
    {
        private readonly List<(Type Type, Action<object> Handler)> _subscribers = new();

        public void Subscribe<T>(Action<T> handler)
        {
            lock (_subscribers)
                _subscribers.Add((typeof(T), e => handler((T)e)));
        }

        public void Publish<T>(T evt) where T : notnull
        {
            (Type Type, Action<object> Handler)[] subscribers;
            lock (_subscribers)
                subscribers = _subscribers.ToArray();
            foreach (var subscriber in subscribers.Where(s => s.Type.IsInstanceOfType(evt)))
                subscriber.Handler(evt);
        }
    }
}

namespace BTCPayServer.Events
{
    public record InvoiceNeedUpdateEvent(string InvoiceId);
}

namespace BTCPayServer.Abstractions.Models
{
    public abstract class BaseBTCPayServerPlugin
    {
        public virtual void Execute(IServiceCollection services)
        {
        }
    }
}
