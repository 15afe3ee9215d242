/*
 * Runs the whole cleanup after a backend switch on TalerMerchantBackend. The plugin gets two
 * assets on one backend: KUDOS on instance default and EUR on instance shop. KUDOS invoices point
 * at an unpaid, a claimed, a paid and an unknown order, and the cleaner is told the saved backend
 * is now instance shop. The test checks each prompt's fate and the settled payment, and that a
 * second run changes nothing.
 */
using BTCPayServer;
using BTCPayServer.Data;
using BTCPayServer.Payments;
using BTCPayServer.Plugins.Taler;
using BTCPayServer.Plugins.Taler.Services;
using BTCPayServer.Services.Invoices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using static Taler.Tests.TestInvoices;

namespace Taler.Tests;

public class OrdersJobTests : MerchantBackendFixture
{
    [Fact]
    public async Task SwitchingBackendsCancelsOrSettlesTheOldBackendsOpenOrders()
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Taler:AssetConfigurationItems:KUDOS:AssetCode"] = "KUDOS",
            ["Taler:AssetConfigurationItems:KUDOS:MerchantBaseUrl"] = BackendUrl,
            ["Taler:AssetConfigurationItems:KUDOS:MerchantInstanceId"] = "default",
            ["Taler:AssetConfigurationItems:KUDOS:ApiToken"] = Token,
            ["Taler:AssetConfigurationItems:EUR:AssetCode"] = "EUR",
            ["Taler:AssetConfigurationItems:EUR:MerchantBaseUrl"] = BackendUrl,
            ["Taler:AssetConfigurationItems:EUR:MerchantInstanceId"] = "shop",
            ["Taler:AssetConfigurationItems:EUR:ApiToken"] = Token,
        }).Build();
        var services = new ServiceCollection()
            .AddSingleton<IConfiguration>(configuration)
            .AddLogging()
            .AddSingleton<InvoiceRepository>()
            .AddSingleton<PaymentService>()
            .AddSingleton<EventAggregator>()
            .AddSingleton<PaymentMethodHandlerDictionary>();
        new TalerPlugin().Execute(services);
        await using var provider = services.BuildServiceProvider();

        // The claimed order is only claimed, while the paid one is claimed and then paid, the
        // order TalerMerchantBackend requires.
        foreach (var orderId in new[] { "unpaid", "claimed", "paid" })
            await CreateOrderAsync("default", orderId, "KUDOS:5.5");
        await WalletAsync("default", "claimed", "claim");
        await WalletAsync("default", "paid", "claim");
        await WalletAsync("default", "paid", "pay");
        await CreateOrderAsync("shop", "eur", "EUR:2");
        var euro = new PaymentMethodId("EUR-TALER");
        var repository = provider.GetRequiredService<InvoiceRepository>();
        // The unknown invoice has no order on the backend, so asking for it gives 404.
        foreach (var orderId in new[] { "unpaid", "claimed", "paid", "unknown" })
            repository.AddInvoice(Invoice(orderId, Details(orderId, BackendUrl, "default")));
        repository.AddInvoice(Invoice("eur", Details("eur", BackendUrl, "shop"), paymentMethodId: euro));

        var link = provider.GetServices<IPaymentLinkExtension>().Single(l => l.PaymentMethodId == Kudos);
        // The link is the pay URI stored in the prompt's Details, not a backend answer.
        Assert.Equal("taler+http://pay/backend.example/instances/default/unpaid/", link.GetPaymentLink(repository.GetInvoice("unpaid")!.GetPaymentPrompt(Kudos)!, null));

        var cleaner = provider.GetRequiredService<TalerStaleBackendOrderCleaner>();
        // 2 prompts are dropped without payment (unpaid deleted, unknown gone) and 1 is settled
        // (paid). 1 is kept (claimed: delete gives 409 and the probe says pending), and EUR
        // already sits on shop.
        Assert.Equal(new TalerStaleOrderCleanupResult(2, 1, 1), await cleaner.AbandonPendingOrdersAsync(BackendUrl, "shop", CancellationToken.None));

        bool Inactive(string invoiceId, PaymentMethodId paymentMethodId)
            => repository.GetInvoice(invoiceId)!.GetPaymentPrompt(paymentMethodId)!.Inactive;
        Assert.True(Inactive("unpaid", Kudos));
        Assert.True(Inactive("unknown", Kudos));
        Assert.True(Inactive("paid", Kudos));
        Assert.False(Inactive("claimed", Kudos));
        Assert.False(Inactive("eur", euro));
        // The Id is the order id, and 5.5 KUDOS comes from the prompt's details.
        var payment = Assert.Single(repository.GetInvoice("paid")!.GetPayments(false));
        Assert.Equal(("paid", 5.5m, "KUDOS", PaymentStatus.Settled), (payment.Id, payment.Value, payment.Currency, payment.Status));

        // Deactivated prompts are not picked again, so only the claimed order is counted, as kept,
        // and no second payment appears.
        Assert.Equal(new TalerStaleOrderCleanupResult(0, 0, 1), await cleaner.AbandonPendingOrdersAsync(BackendUrl, "shop", CancellationToken.None));
        Assert.Single(repository.GetInvoice("paid")!.GetPayments(false));
    }
}
