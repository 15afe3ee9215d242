/*
 * Tests the policy for saving a merchant backend: whether it counts as changed, which stored
 * credentials are cleared, when the stored token may be reused and how addresses compare. Stored()
 * holds a mixed-case host with a trailing slash and a blank instance. The cases show it equals a
 * lower-case, slash-less URL on instance default.
 */
using BTCPayServer.Plugins.Taler.Configuration;
using BTCPayServer.Plugins.Taler.Services;

namespace Taler.Tests;

public class BackendCredentialPolicyTests
{
    private static TalerServerSettings Stored() => new()
    {
        MerchantBaseUrl = "https://Backend.example/taler/",
        MerchantInstanceId = " ",
        ApiToken = "secret-token:old",
        InstancePassword = "password",
    };

    /// <summary>
    /// Rows: the same backend clears nothing, and instance shop clears only the token. Another host
    /// clears the password too, unless the password was retyped.
    /// </summary>
    [Theory]
    [InlineData("https://backend.example/taler", "default", false, false, false, false)]
    [InlineData("https://backend.example/taler/", "shop", false, true, true, false)]
    [InlineData("https://other.example/taler/", null, false, true, true, true)]
    [InlineData("https://other.example/taler/", null, true, true, true, false)]
    public void EvaluatesAChangeOfTheSavedBackend(string newUrl, string? newInstance, bool passwordRetyped,
        bool backendChanged, bool clearApiToken, bool clearInstancePassword)
    {
        var decision = TalerBackendCredentialPolicy.EvaluateBackendChange(Stored(), newUrl, newInstance, passwordRetyped);
        Assert.Equal(new TalerBackendChangeDecision(backendChanged, clearApiToken, clearInstancePassword), decision);
    }

    /// <summary>
    /// With no stored URL the backend counts as changed, yet nothing is cleared.
    /// </summary>
    [Fact]
    public void FirstConfigurationClearsNothing()
        => Assert.Equal(new TalerBackendChangeDecision(true, false, false),
            TalerBackendCredentialPolicy.EvaluateBackendChange(new TalerServerSettings(), "https://backend.example/", null, false));

    [Fact]
    public void StoredTokenIsOnlyHandedOutForItsOwnBackend()
    {
        Assert.Equal("secret-token:old", TalerBackendCredentialPolicy.ResolveStoredToken("https://backend.example/taler", "default", Stored()));
        Assert.Null(TalerBackendCredentialPolicy.ResolveStoredToken("https://backend.example/taler", "shop", Stored()));
        Assert.Null(TalerBackendCredentialPolicy.ResolveStoredToken("https://other.example/taler", "default", Stored()));
    }

    /// <summary>
    /// A host without a scheme never matches, not even itself.
    /// </summary>
    [Fact]
    public void UnparseableAddressIsNeverTheSameBackend()
    {
        Assert.False(TalerBackendIdentity.SameBackend(null, null, null, null));
        Assert.False(TalerBackendIdentity.SameBackend("backend.example", "default", "backend.example", "default"));
    }
}
