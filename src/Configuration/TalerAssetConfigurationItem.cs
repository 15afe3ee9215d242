using BTCPayServer.Payments;

namespace BTCPayServer.Plugins.Taler.Configuration;

/// <summary>
/// One Taler currency the store takes, and the merchant backend that creates its orders.
/// </summary>
public class TalerAssetConfigurationItem
{
    public string AssetCode { get; set; } = string.Empty;
    public string? MerchantBaseUrl { get; set; }
    public string? MerchantInstanceId { get; set; }
    public string? ApiToken { get; set; }

    public PaymentMethodId GetPaymentMethodId() => new($"{AssetCode}-TALER");
}
