namespace BTCPayServer.Plugins.Taler.Services;

/// <summary>
/// Snapshot of the connected merchant backend's <c>/config</c>.
/// </summary>
/// <param name="SelfProvisioning">Whether the backend allows self-provisioning of instances.</param>
/// <param name="Version">Backend release version (<c>/config</c>'s <c>version</c> field).</param>
/// <param name="ProtocolVersion">Taler protocol version reported by the backend.</param>
public record TalerConfig(bool SelfProvisioning, string Version, string ProtocolVersion);
