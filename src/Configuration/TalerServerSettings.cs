namespace BTCPayServer.Plugins.Taler.Configuration;

/// <summary>
/// The saved connection to the merchant backend.
/// </summary>
public class TalerServerSettings
{
    public string? MerchantBaseUrl { get; set; }
    public string? MerchantInstanceId { get; set; }
    public string? ApiToken { get; set; }
    public string? InstancePassword { get; set; }
}
