/*
 * Defines the details a Taler payment prompt stores and the data a recorded Taler payment carries.
 * It also defines a per-asset handler that holds only its payment method id, and a link extension
 * that turns a prompt's stored details into the wallet link shown to payers. The extension reads
 * the details back from the prompt's JSON. It returns the pay URI only when the merchant request
 * guard accepts it, and returns no link otherwise.
 */
using BTCPayServer.Plugins.Taler.Configuration;
using BTCPayServer.Payments;
using BTCPayServer.Services.Invoices;
using Microsoft.AspNetCore.Mvc;

namespace BTCPayServer.Plugins.Taler.Services.Payments;

public class TalerPaymentMethodDetails
{
    public required string OrderId { get; init; }
    /// <summary>Wallet payment link.</summary>
    public required string TalerPayUri { get; init; }
    public required string AssetCode { get; init; }
    public required decimal Amount { get; init; }

    /// <summary>Which merchant backend created this order.</summary>
    public string? MerchantBaseUrl { get; init; }
    public string? MerchantInstanceId { get; init; }
}

public class TalerPaymentData
{
    public required string OrderId { get; init; }

    public required string AssetCode { get; init; }
    public required decimal Amount { get; init; }

    public string? TalerPayUri { get; init; }

    public string? MerchantBaseUrl { get; init; }
    public string? MerchantInstanceId { get; init; }
}

/// <summary>The payment method handler of one Taler asset.</summary>
public class TalerPaymentMethodHandler(PaymentMethodId paymentMethodId) : IPaymentMethodHandler
{
    public PaymentMethodId PaymentMethodId { get; } = paymentMethodId;
}

public class TalerPaymentLinkExtension(PaymentMethodId paymentMethodId) : IPaymentLinkExtension
{
    public PaymentMethodId PaymentMethodId { get; } = paymentMethodId;

    public string? GetPaymentLink(PaymentPrompt prompt, IUrlHelper? urlHelper)
    {
        // A prompt with no stored details gets no link, and no deserialization is attempted.
        if (prompt.Details == null)
            return null;
        var details = prompt.Details.ToObject<TalerPaymentMethodDetails>();
        if (!TalerMerchantRequestGuard.IsAcceptableWalletPayUri(details?.TalerPayUri))
            return null;
        return details.TalerPayUri;
    }
}

public class TalerPaymentMethodConfig
{
}
