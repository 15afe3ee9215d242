// A plain stand-in for BTCPay Server, the host that loads the plugin: its event bus and plugin base class.
using Microsoft.Extensions.DependencyInjection;

namespace BTCPayServer
{
    /// <summary>Nothing in the stand-in listens to events, so publishing one does nothing.</summary>
    public class EventAggregator
    {
        public void Publish<T>(T evt) where T : notnull
        {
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
