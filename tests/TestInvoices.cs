/*
 * Builders for test data. Invoice makes an invoice with one prompt, activated and for KUDOS-TALER
 * unless told otherwise. Details serializes prompt details worth 5.5 KUDOS with a pay URI derived
 * from the order id.
 */
using BTCPayServer.Payments;
using BTCPayServer.Plugins.Taler.Services.Payments;
using BTCPayServer.Services.Invoices;
using Newtonsoft.Json.Linq;

namespace Taler.Tests;

static class TestInvoices
{
    public static readonly PaymentMethodId Kudos = new("KUDOS-TALER");

    public static InvoiceEntity Invoice(string id, JToken? details, bool activated = true, PaymentMethodId? paymentMethodId = null)
    {
        var invoice = new InvoiceEntity { Id = id };
        // Details are stored as given, so tests can pass a non-object token or null.
        invoice.Prompts.Add(new PaymentPrompt { PaymentMethodId = paymentMethodId ?? Kudos, Activated = activated, Details = details });
        return invoice;
    }

    public static JToken Details(string orderId, string? merchantBaseUrl, string? instance = null, string? payUri = null)
        => JToken.FromObject(new TalerPaymentMethodDetails
        {
            OrderId = orderId,
            TalerPayUri = payUri ?? $"taler+http://pay/backend.example/instances/default/{orderId}/",
            AssetCode = "KUDOS",
            Amount = 5.5m,
            MerchantBaseUrl = merchantBaseUrl,
            MerchantInstanceId = instance,
        });
}
