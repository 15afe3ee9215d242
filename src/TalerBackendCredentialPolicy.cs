/*
 * Decides which stored Taler merchant credentials survive when settings point at a different
 * backend, and which stored token or password may be reused for a target backend. A backend here
 * is a normalized URL plus an instance id, and every comparison goes through TalerBackendIdentity.
 */
using BTCPayServer.Plugins.Taler.Configuration;

namespace BTCPayServer.Plugins.Taler.Services
{
    /// <summary>
    /// Tells the caller whether the backend changed, and which stored secrets to clear as a result.
    /// </summary>
    public record TalerBackendChangeDecision(
        bool BackendChanged,
        bool ClearApiToken,
        bool ClearInstancePassword)
    {
        public static readonly TalerBackendChangeDecision NoChange = new(false, false, false);
    }

    public static class TalerBackendCredentialPolicy
    {
        /// <summary>
        /// For example, with the same URL but instance "shop1" changed to "shop2", the result is
        /// (true, true, false): the token is cleared and the password is kept. A different URL
        /// without a retyped password clears both.
        /// </summary>
        public static TalerBackendChangeDecision EvaluateBackendChange(
            TalerServerSettings current,
            string? newUrl,
            string? newInstance,
            bool passwordRetyped)
        {
            // If either URL fails to parse, SameBackend returns false, so unparsable input counts
            // as a change.
            if (TalerBackendIdentity.SameBackend(newUrl, newInstance, current.MerchantBaseUrl, current.MerchantInstanceId))
                return TalerBackendChangeDecision.NoChange;

            // A stored URL alone counts here, so a change away from a URL-only configuration still
            // clears the token.
            var hadStoredCredential =
                !string.IsNullOrWhiteSpace(current.MerchantBaseUrl)
                || !string.IsNullOrWhiteSpace(current.ApiToken)
                || !string.IsNullOrWhiteSpace(current.InstancePassword);

            // With nothing stored there is nothing to clear, but the change is still reported.
            if (!hadStoredCredential)
                return new TalerBackendChangeDecision(true, false, false);

            var sameHost = TalerBackendIdentity.SameHost(newUrl, current.MerchantBaseUrl);

            return new TalerBackendChangeDecision(
                BackendChanged: true,
                ClearApiToken: true,
                ClearInstancePassword: !sameHost && !passwordRetyped);
        }

        /// <summary>
        /// Returns the stored token only when the target URL and instance match the stored backend.
        /// It returns null when no token is stored, when the backends differ, or when either URL
        /// cannot be parsed.
        /// </summary>
        public static string? ResolveStoredToken(
            string? targetUrl,
            string? targetInstance,
            TalerServerSettings settings)
        {
            if (string.IsNullOrWhiteSpace(settings.ApiToken))
                return null;

            return TalerBackendIdentity.SameBackend(
                targetUrl, targetInstance,
                settings.MerchantBaseUrl, settings.MerchantInstanceId)
                ? settings.ApiToken
                : null;
        }

        public static string? ResolveStoredTokenForStoredBackend(TalerServerSettings settings)
            => ResolveStoredToken(settings.MerchantBaseUrl, settings.MerchantInstanceId, settings);

        public static bool CanReuseStoredPassword(string? targetUrl, string? storedUrl)
            => TalerBackendIdentity.SameHost(targetUrl, storedUrl);

        public static bool IsRuntimeBackendCurrent(
            TalerServerSettings? settings,
            TalerAssetConfigurationItem runtimeAsset)
        {
            // With no settings there is nothing to compare, so the runtime asset is treated as
            // current.
            if (settings is null)
                return true;

            return TalerBackendIdentity.SameBackend(
                settings.MerchantBaseUrl,
                settings.MerchantInstanceId,
                runtimeAsset.MerchantBaseUrl,
                runtimeAsset.MerchantInstanceId);
        }
    }
}
