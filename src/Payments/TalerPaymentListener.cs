/*
 * Two helpers work from a Taler prompt's stored details. One tells whether the order was created
 * on the backend the asset is now configured with, and the other turns that order into a settled
 * host payment. The backend comparison is left to TalerBackendIdentity.SameBackend, and the
 * payment is built only from the prompt's details, with no call to the backend.
 */
using BTCPayServer.Data;
using BTCPayServer.Plugins.Taler.Configuration;
using BTCPayServer.Services.Invoices;
using Newtonsoft.Json.Linq;

namespace BTCPayServer.Plugins.Taler.Services.Payments;

public class TalerPaymentListener
{
    /// <summary>Whether the prompt's order was created on the asset's merchant backend.</summary>
    public static bool IsPromptBackendCurrent(TalerPaymentMethodDetails details, TalerAssetConfigurationItem asset)
        => TalerBackendIdentity.SameBackend(details.MerchantBaseUrl, details.MerchantInstanceId, asset.MerchantBaseUrl, asset.MerchantInstanceId);

    /// <summary>A settled payment of the prompt's order, with the order id as its payment id.</summary>
    public static PaymentData CreateSettledPayment(InvoiceEntity invoice, TalerPaymentMethodHandler handler, TalerPaymentMethodDetails details)
        => new()
        {
            Id = details.OrderId,
            InvoiceDataId = invoice.Id,
            PaymentMethodId = handler.PaymentMethodId,
            Status = PaymentStatus.Settled,
            Amount = details.Amount,
            Currency = details.AssetCode,
            Details = JToken.FromObject(new TalerPaymentData
            {
                OrderId = details.OrderId,
                AssetCode = details.AssetCode,
                Amount = details.Amount,
                TalerPayUri = details.TalerPayUri,
                MerchantBaseUrl = details.MerchantBaseUrl,
                MerchantInstanceId = details.MerchantInstanceId,
            }),
        };
}
