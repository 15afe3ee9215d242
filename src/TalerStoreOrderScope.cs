using System;
using System.Collections.Generic;
using System.Linq;
using BTCPayServer.Payments;
using BTCPayServer.Plugins.Taler.Services.Payments;
using BTCPayServer.Services.Invoices;
using Newtonsoft.Json;

namespace BTCPayServer.Plugins.Taler.Services;

/// <summary>
/// Pure helpers that confine order queries to <b>this store's invoices</b>.
///
/// <para>
/// The order IDs are taken from the Taler prompt details already persisted
/// on the store's invoices (<see cref="TalerPaymentMethodDetails.OrderId"/>).
/// </para>
/// </summary>
public static class TalerStoreOrderScope
{
    /// <summary>Slack subtracted from the oldest known order creation date when computing the scan start.</summary>
    private static readonly TimeSpan ScanStartMargin = TimeSpan.FromDays(7);

    private static readonly JsonSerializer Serializer = BTCPayServer.Data.BlobSerializer.CreateSerializer().Item2;

    /// <summary>
    /// The scan start for a store's order query: the oldest known order
    /// creation date minus <see cref="ScanStartMargin"/>, or <see langword="null"/>
    /// when no creation date is known.
    /// </summary>
    public static DateTimeOffset? ComputeScanStart(IEnumerable<DateTimeOffset?> orderCreationDates)
    {
        DateTimeOffset? oldest = null;
        foreach (var d in orderCreationDates)
        {
            // Missing creation dates are ignored. If every date is missing, or the input is empty,
            // the result is null.
            if (d is not { } created)
                continue;
            if (oldest is { } o && created >= o)
                continue;
            oldest = created;
        }
        // If the oldest order was created at day 10, the scan starts at day 3, which is seven days
        // earlier.
        return oldest is { } start ? start - ScanStartMargin : null;
    }

    /// <summary>
    /// The store's own Taler order IDs, collected from the payment prompts of
    /// the supplied invoices. Only invoices returned by the (already
    /// store-scoped) invoice query are consulted — an order ID that exists
    /// on another store's invoice is never collected here, which is the
    /// isolation guarantee.
    /// </summary>
    public static HashSet<string> CollectOrderIds(IEnumerable<InvoiceEntity> invoices, PaymentMethodId paymentMethodId)
    {
        // Ids that differ only by letter case collapse into one entry.
        var orderIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var invoice in invoices)
        {
            var prompt = invoice?.GetPaymentPrompt(paymentMethodId);
            // Unlike the stale-order cleaner, this also collects ids from inactive or unactivated
            // prompts, as long as their details can be read.
            if (prompt?.Details is null)
                continue;
            TalerPaymentMethodDetails? details;
            try { details = prompt.Details.ToObject<TalerPaymentMethodDetails>(Serializer); }
            catch (JsonSerializationException) { continue; }
            if (!string.IsNullOrWhiteSpace(details?.OrderId))
                orderIds.Add(details.OrderId);
        }
        return orderIds;
    }
}
