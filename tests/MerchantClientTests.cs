/*
 * Runs TalerMerchantClient against TalerMerchantBackend. An order is read before and after a
 * wallet claims and pays it, and an unknown order must raise TalerOrderNotFoundException carrying
 * its id. A wrong token must make the probe Unavailable, not Gone.
 */
using BTCPayServer.Plugins.Taler.Services;
using Microsoft.Extensions.Logging.Abstractions;

namespace Taler.Tests;

public class MerchantClientTests : MerchantBackendFixture
{
    [Fact]
    public async Task ReadsTheOrderStatus()
    {
        using var http = new HttpClient();
        var client = new TalerMerchantClient(http);
        await CreateOrderAsync("default", "o1", "KUDOS:5.5");
        var unpaid = await client.GetOrderStatusAsync(BackendUrl, "default", Token, "o1", CancellationToken.None);
        // Unpaid answers give the amount in total_amount, so KUDOS:5.5 becomes 5.5 and KUDOS.
        Assert.Equal((false, 5.5m, "KUDOS"), (unpaid.Paid, unpaid.Amount, unpaid.Currency));
        Assert.StartsWith("taler+http://pay/", unpaid.TalerPayUri);

        await WalletAsync("default", "o1", "claim");
        await WalletAsync("default", "o1", "pay");
        var paid = await client.GetOrderStatusAsync(BackendUrl, "default", Token, "o1", CancellationToken.None);
        // The paid answer has the amount only under contract_terms, so the same numbers show that
        // path works.
        Assert.Equal((true, 5.5m, "KUDOS"), (paid.Paid, paid.Amount, paid.Currency));
    }

    [Fact]
    public async Task UnknownOrderThrowsNotFoundAndWrongTokenKeepsTheOrderMonitored()
    {
        using var http = new HttpClient();
        var client = new TalerMerchantClient(http);
        var notFound = await Assert.ThrowsAsync<TalerOrderNotFoundException>(
            () => client.DeleteOrderAsync(BackendUrl, "default", Token, "missing", CancellationToken.None));
        Assert.Equal("missing", notFound.OrderId);

        await CreateOrderAsync("default", "o2", "KUDOS:1");
        // The backend answers 401, which is an HttpRequestException rather than not-found, so the
        // order is not taken as gone.
        Assert.Equal(TalerStaleOrderProbeResult.Unavailable, await TalerStaleBackendOrderCleaner.ProbeOrderAsync(
            client, BackendUrl, "default", "secret-token:wrong", "o2", NullLogger.Instance, CancellationToken.None));
    }
}
