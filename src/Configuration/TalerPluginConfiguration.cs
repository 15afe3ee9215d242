namespace BTCPayServer.Plugins.Taler.Configuration;

public class TalerPluginConfiguration
{
    /// <summary>The configured assets, keyed by asset code.</summary>
    public Dictionary<string, TalerAssetConfigurationItem> AssetConfigurationItems { get; set; } = new();
}
