// A plain stand-in for BTCPay Server, the host that loads the plugin: payment method ids, handlers and links.
using BTCPayServer.Services.Invoices;
using Microsoft.AspNetCore.Mvc;

namespace BTCPayServer.Payments;

public record PaymentMethodId(string Id)
{
    public override string ToString() => Id;
}

public interface IPaymentMethodHandler
{
    PaymentMethodId PaymentMethodId { get; }
}

public class PaymentMethodHandlerDictionary(IEnumerable<IPaymentMethodHandler> handlers)
{
    private readonly Dictionary<PaymentMethodId, IPaymentMethodHandler> _handlers = handlers.ToDictionary(h => h.PaymentMethodId);

    public IPaymentMethodHandler this[PaymentMethodId paymentMethodId] => _handlers[paymentMethodId];
}

public interface IPaymentLinkExtension
{
    PaymentMethodId PaymentMethodId { get; }
    string? GetPaymentLink(PaymentPrompt prompt, IUrlHelper? urlHelper);
}
