/*
 * Tests the two pure rules of the cleanup. DecideOrderFate turns the outcome of deleting and
 * probing an order into what happens to its prompt. SelectPromptsToAbandon picks the invoices
 * whose activated prompt has an order on the replaced backend.
 */
using BTCPayServer.Plugins.Taler.Configuration;
using BTCPayServer.Plugins.Taler.Services;
using Newtonsoft.Json.Linq;
using static Taler.Tests.TestInvoices;

namespace Taler.Tests;

public class StaleOrderRulesTests
{
    /// <summary>
    /// A deleted order is dropped whatever the probe says, and a paid one is settled first. A
    /// pending or unreadable one stays monitored.
    /// </summary>
    [Theory]
    [InlineData(true, null, TalerStaleOrderFate.Deactivate)]
    [InlineData(false, TalerStaleOrderProbeResult.Gone, TalerStaleOrderFate.Deactivate)]
    [InlineData(false, TalerStaleOrderProbeResult.Paid, TalerStaleOrderFate.SettleThenDeactivate)]
    [InlineData(false, TalerStaleOrderProbeResult.StillPending, TalerStaleOrderFate.KeepMonitoring)]
    [InlineData(false, TalerStaleOrderProbeResult.Unavailable, TalerStaleOrderFate.KeepMonitoring)]
    public void DecidesTheFateOfAnOrderOnTheReplacedBackend(bool deleted, TalerStaleOrderProbeResult? probe, TalerStaleOrderFate fate)
        => Assert.Equal(fate, TalerStaleBackendOrderCleaner.DecideOrderFate(deleted, probe));

    [Fact]
    public void AbandonsOnlyActivatedPromptsOnTheReplacedBackend()
    {
        var oldAsset = new TalerAssetConfigurationItem { AssetCode = "KUDOS", MerchantBaseUrl = "https://old.example/", MerchantInstanceId = "default" };
        // Only old qualifies: the host compares case-insensitively, and the missing slash and a
        // null instance still match default. Other backends or instances, inactive prompts, JArray
        // details, blank order ids and null entries are skipped without throwing.
        var invoices = new[]
        {
            Invoice("old", Details("o1", "https://OLD.example", null)),
            Invoice("other-backend", Details("o2", "https://new.example/", "default")),
            Invoice("other-instance", Details("o3", "https://old.example/", "shop")),
            Invoice("not-activated", Details("o4", "https://old.example/"), activated: false),
            Invoice("unreadable", new JArray()),
            Invoice("no-order-id", Details(" ", "https://old.example/")),
            null!,
        };
        var selected = TalerStaleBackendOrderCleaner.SelectPromptsToAbandon(invoices, Kudos, oldAsset);
        Assert.Equal(["old"], selected.Select(s => s.Invoice.Id));
        Assert.Equal("o1", selected[0].Details.OrderId);
    }
}
