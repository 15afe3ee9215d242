/*
 * Checks that the pay link extension hands out a prompt's stored pay URI only when it is a Taler
 * wallet pay URI, giving null for an https address or missing details. It also checks which URIs
 * the request guard accepts: pay URIs over taler or taler+http with host and port, but no refund
 * URI, relative path or null.
 */
using BTCPayServer.Plugins.Taler.Services;
using BTCPayServer.Plugins.Taler.Services.Payments;
using static Taler.Tests.TestInvoices;

namespace Taler.Tests;

public class PaymentLinkTests
{
    [Fact]
    public void HandsOutOnlyTheWalletPayLinkOfThePrompt()
    {
        var links = new TalerPaymentLinkExtension(Kudos);
        var prompt = Invoice("i1", Details("o1", null, payUri: "taler://pay/backend.example/o1/")).GetPaymentPrompt(Kudos)!;
        Assert.Equal("taler://pay/backend.example/o1/", links.GetPaymentLink(prompt, null));

        prompt.Details = Details("o1", null, payUri: "https://backend.example/orders/o1");
        Assert.Null(links.GetPaymentLink(prompt, null));

        prompt.Details = null;
        Assert.Null(links.GetPaymentLink(prompt, null));
    }

    [Theory]
    [InlineData("taler+http://pay/127.0.0.1:9966/instances/default/o1/", true)]
    [InlineData("taler://refund/backend.example/o1/", false)]
    [InlineData("pay/o1", false)]
    [InlineData(null, false)]
    public void AcceptsOnlyAbsoluteTalerPayUris(string? uri, bool acceptable)
        => Assert.Equal(acceptable, TalerMerchantRequestGuard.IsAcceptableWalletPayUri(uri));
}
