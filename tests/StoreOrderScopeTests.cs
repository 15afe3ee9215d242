/*
 * Tests TalerStoreOrderScope: where a scan of a store's orders starts, and which order ids its
 * invoices own.
 */
using BTCPayServer.Payments;
using BTCPayServer.Plugins.Taler.Services;
using Newtonsoft.Json.Linq;
using static Taler.Tests.TestInvoices;

namespace Taler.Tests;

public class StoreOrderScopeTests
{
    [Fact]
    public void ScanStartsAWeekBeforeTheOldestKnownOrder()
    {
        var day10 = new DateTimeOffset(2026, 12, 10, 0, 0, 0, TimeSpan.Zero);
        // Nulls are skipped, so the earliest time, day10, gives day10 minus seven days; all nulls
        // give null.
        Assert.Equal(day10.AddDays(-7), TalerStoreOrderScope.ComputeScanStart([day10.AddDays(2), null, day10, day10.AddDays(1)]));
        Assert.Null(TalerStoreOrderScope.ComputeScanStart([null, null]));
    }

    [Fact]
    public void CollectsTheOrderIdsOfTheStoresOwnPrompts()
    {
        var invoices = new[]
        {
            Invoice("a", Details("Order-1", null)),
            Invoice("b", Details("order-1", null), activated: false),
            Invoice("c", Details("order-2", null)),
            Invoice("d", new JValue("not details")),
            Invoice("e", Details("order-3", null), paymentMethodId: new PaymentMethodId("EUR-TALER")),
        };
        var ids = TalerStoreOrderScope.CollectOrderIds(invoices, Kudos);
        // Order-1 and order-1 make one entry, found even as ORDER-1, so ids compare
        // case-insensitively. The non-object details of d and the other payment method of e add
        // none.
        Assert.Equal(2, ids.Count);
        Assert.Contains("ORDER-1", ids);
        Assert.Contains("order-2", ids);
    }
}
