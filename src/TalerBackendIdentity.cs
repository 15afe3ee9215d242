/*
 * Reduces a merchant backend address to a canonical form so that equivalent URLs and instance ids
 * compare equal with ordinal string checks.
 */
using System;

namespace BTCPayServer.Plugins.Taler.Services
{
    public static class TalerBackendIdentity
    {
        public static bool TryNormalizeUrl(string? url, out string normalized)
        {
            normalized = string.Empty;

            if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return false;

            normalized = $"{uri.Scheme}://{uri.Host.ToLowerInvariant()}:{uri.Port}{uri.AbsolutePath.TrimEnd('/')}";
            return true;
        }

        /// <summary>
        /// A blank or null instance becomes "default", so it matches an explicit "default".
        /// </summary>
        public static string NormalizeInstance(string? instanceId)
            => string.IsNullOrWhiteSpace(instanceId) ? "default" : instanceId.Trim();

        public static bool SameBackend(string? urlA, string? instanceA, string? urlB, string? instanceB)
        {
            // An unparsable URL on either side makes the backends differ, even when both are null.
            if (!TryNormalizeUrl(urlA, out var normalizedA) || !TryNormalizeUrl(urlB, out var normalizedB))
                return false;

            return string.Equals(normalizedA, normalizedB, StringComparison.Ordinal)
                && string.Equals(NormalizeInstance(instanceA), NormalizeInstance(instanceB), StringComparison.Ordinal);
        }

        /// <summary>
        /// Compares the whole normalized URL, path included, and ignores the instance id.
        /// </summary>
        public static bool SameHost(string? urlA, string? urlB)
            => TryNormalizeUrl(urlA, out var normalizedA)
               && TryNormalizeUrl(urlB, out var normalizedB)
               && string.Equals(normalizedA, normalizedB, StringComparison.Ordinal);
    }
}
