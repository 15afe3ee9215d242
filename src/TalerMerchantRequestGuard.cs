using System.Diagnostics.CodeAnalysis;

namespace BTCPayServer.Plugins.Taler.Services;

public static class TalerMerchantRequestGuard
{
    /// <summary>
    /// True only for an absolute <c>taler://pay/…</c> or <c>taler+http://pay/…</c> URI, the links a
    /// wallet pays.
    /// </summary>
    public static bool IsAcceptableWalletPayUri([NotNullWhen(true)] string? uri)
        => Uri.TryCreate(uri, UriKind.Absolute, out var parsed)
           && parsed.Scheme is "taler" or "taler+http"
           && parsed.Host == "pay";
}
