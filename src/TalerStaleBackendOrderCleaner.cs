/*
 * Moves invoices off a merchant backend that the connection no longer points to. It skips assets
 * with no URL or token and assets already on the new backend. For each other configured asset, it
 * loads the monitored invoices and picks the activated Taler prompts whose order belongs to the
 * old backend. It then tries to delete each order there, and probes the order's status when the
 * delete fails or is skipped. DecideOrderFate maps those outcomes to deactivating the prompt,
 * booking the payment first, or leaving it monitored. The number of orders in each outcome is
 * returned to the caller. All backend calls share one linked cancellation scope bounded by
 * CleanupBudget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BTCPayServer.Events;
using BTCPayServer.Payments;
using BTCPayServer.Plugins.Taler.Configuration;
using BTCPayServer.Plugins.Taler.Services.Payments;
using BTCPayServer.Services.Invoices;
using Microsoft.Extensions.Logging;

namespace BTCPayServer.Plugins.Taler.Services;

/// <summary>
/// When the connection is re-pointed at another merchant backend (instance or URL changes), orders still
/// pending on the old backend are cancelled there and their prompts deactivated, so payment monitoring
/// does not keep running for them.
/// </summary>
public class TalerStaleBackendOrderCleaner
{
    // Shared time budget for the backend calls made while abandoning the old backend's orders.
    private static readonly TimeSpan CleanupBudget = TimeSpan.FromSeconds(20);

    /// <summary>
    /// Prompt details are read with BTCPay's blob serializer settings rather than Newtonsoft
    /// defaults.
    /// </summary>
    private static readonly Newtonsoft.Json.JsonSerializer Serializer = BTCPayServer.Data.BlobSerializer.CreateSerializer().Item2;

    private readonly InvoiceRepository _invoiceRepository;
    private readonly EventAggregator _eventAggregator;
    private readonly TalerMerchantClient _merchantClient;
    private readonly TalerPluginConfiguration _settings;
    private readonly PaymentMethodHandlerDictionary _handlers;
    private readonly BTCPayServer.Services.Invoices.PaymentService _paymentService;
    private readonly ILogger<TalerStaleBackendOrderCleaner> _logger;

    public TalerStaleBackendOrderCleaner(InvoiceRepository invoiceRepository, EventAggregator eventAggregator, TalerMerchantClient talerMerchantClient,
        TalerPluginConfiguration talerPluginConfiguration, PaymentMethodHandlerDictionary handlers, BTCPayServer.Services.Invoices.PaymentService paymentService,
        ILogger<TalerStaleBackendOrderCleaner> logger)
    {
        _invoiceRepository = invoiceRepository;
        _eventAggregator = eventAggregator;
        _merchantClient = talerMerchantClient;
        _settings = talerPluginConfiguration;
        _handlers = handlers;
        _paymentService = paymentService;
        _logger = logger;
    }

    /// <summary>
    /// Cancels unpaid orders that belong to Taler prompts on the replaced backend.
    /// Returns counts for the caller to log.
    /// </summary>
    public async Task<TalerStaleOrderCleanupResult> AbandonPendingOrdersAsync(string newUrl, string newInstance, CancellationToken requestToken)
    {
        int deactivated = 0, settled = 0, keptMonitoring = 0;
        // Linked to the request token and capped at CleanupBudget. Once either fires, the
        // remaining orders skip the delete attempt, and the probe runs with the already cancelled
        // token.
        using var scope = CancellationTokenSource.CreateLinkedTokenSource(requestToken);
        scope.CancelAfter(CleanupBudget);
        foreach (var asset in _settings.AssetConfigurationItems.Values)
        {
            // An asset without a URL or token cannot be called. An asset already on the new
            // backend has no stale orders. Both are skipped.
            if (string.IsNullOrWhiteSpace(asset.MerchantBaseUrl) || string.IsNullOrWhiteSpace(asset.ApiToken)
                || TalerBackendIdentity.SameBackend(asset.MerchantBaseUrl, asset.MerchantInstanceId, newUrl, newInstance))
                continue;

            var pmi = asset.GetPaymentMethodId();
            InvoiceEntity[] invoices;
            try
            {
                // Uses requestToken rather than the budgeted scope, so the 20-second budget does
                // not cut short loading invoices.
                invoices = await _invoiceRepository.GetMonitoredInvoices(pmi, requestToken);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not load pending invoices for {PaymentMethodId}; orders on the old backend were not cancelled", pmi);
                // A failed load skips only this asset; the remaining assets are still processed.
                continue;
            }
            // The normalized old instance is used for both the delete and the probe calls.
            var instance = TalerBackendIdentity.NormalizeInstance(asset.MerchantInstanceId);
            foreach (var (invoice, prompt, details) in SelectPromptsToAbandon(invoices, pmi, asset))
            {
                var deleted = false;
                // After the budget is spent, deleted stays false, so the order falls through to
                // the probe.
                if (!scope.IsCancellationRequested)
                {
                    try
                    {
                        await _merchantClient.DeleteOrderAsync(asset.MerchantBaseUrl, instance, asset.ApiToken, details.OrderId, scope.Token);
                        deleted = true;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Could not cancel order {OrderId} on old backend {MerchantBaseUrl}", details.OrderId, asset.MerchantBaseUrl);
                    }
                }
                // A successful delete needs no probe: probe is null and DecideOrderFate relies on
                // deleted alone.
                TalerStaleOrderProbeResult? probe = deleted
                    ? null
                    : await ProbeOrderAsync(_merchantClient, asset.MerchantBaseUrl, instance, asset.ApiToken, details.OrderId, _logger, scope.Token);
                switch (DecideOrderFate(deleted, probe))
                {
                    case TalerStaleOrderFate.Deactivate:
                        deactivated++;
                        // The counter is incremented before the deactivation, so it counts the
                        // attempt even if persisting fails inside DeactivatePromptAsync.
                        await DeactivatePromptAsync(invoice, prompt);
                        break;
                    case TalerStaleOrderFate.SettleThenDeactivate:
                        // The prompt is deactivated only after the payment is booked. If booking
                        // fails, the prompt stays active and the invoice remains monitored.
                        if (await TryRecordPaymentAsync(invoice, asset, pmi, details))
                        {
                            settled++;
                            await DeactivatePromptAsync(invoice, prompt);
                        }
                        else
                        {
                            keptMonitoring++;
                        }
                        break;
                    default:
                        keptMonitoring++;
                        _logger.LogWarning("Order {OrderId} on old backend {MerchantBaseUrl} may still be payable; it stays monitored until BTCPay restarts, then is dropped",
                            details.OrderId, asset.MerchantBaseUrl);
                        break;
                }
            }
        }
        return new TalerStaleOrderCleanupResult(deactivated, settled, keptMonitoring);
    }

    /// <summary>Decides what to do with a replaced-backend order. Separated from
    /// the probe for unit testing: a status the old backend still reports
    /// as unpaid must NOT deactivate the invoice's monitoring.</summary>
    public static TalerStaleOrderFate DecideOrderFate(bool deleted, TalerStaleOrderProbeResult? probe) =>
        deleted || probe == TalerStaleOrderProbeResult.Gone
            ? TalerStaleOrderFate.Deactivate
            : probe == TalerStaleOrderProbeResult.Paid
                ? TalerStaleOrderFate.SettleThenDeactivate
                : TalerStaleOrderFate.KeepMonitoring;

    /// <summary>Asks the OLD backend about one order, so a backend that already
    /// took the payment ends monitoring (settling the invoice when it is still
    /// open) instead of possibly orphaning it.</summary>
    public static async Task<TalerStaleOrderProbeResult> ProbeOrderAsync(
        TalerMerchantClient client, string baseUrl, string instanceId, string apiToken, string orderId, ILogger logger, CancellationToken cancellationToken)
    {
        try
        {
            var status = await client.GetOrderStatusAsync(baseUrl, instanceId, apiToken, orderId, cancellationToken);
            // Any status not reported as paid counts as StillPending, which DecideOrderFate keeps
            // monitored.
            return status.Paid ? TalerStaleOrderProbeResult.Paid : TalerStaleOrderProbeResult.StillPending;
        }
        catch (TalerOrderNotFoundException)
        {
            // An order the old backend no longer knows counts as Gone and is deactivated, like a
            // successful delete.
            return TalerStaleOrderProbeResult.Gone;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Could not check order {OrderId} status on the old backend", orderId);
            // Every other failure, including cancellation by the budget scope, yields Unavailable,
            // which keeps the order monitored rather than dropping it.
            return TalerStaleOrderProbeResult.Unavailable;
        }
    }

    /// <summary>Books a payment that already happened on the replaced backend
    /// into its invoice. Returns false when the payment could not be
    /// recorded — the caller must then keep monitoring.</summary>
    private async Task<bool> TryRecordPaymentAsync(InvoiceEntity invoice, TalerAssetConfigurationItem asset, PaymentMethodId pmi, TalerPaymentMethodDetails details)
    {
        try
        {
            // A payment already booked under this order id for this method counts as success, so a
            // repeated cleanup does not book it twice.
            if (invoice.GetPayments(false)
                .Any(p => p.PaymentMethodId == pmi && p.Id == details.OrderId))
                return true;
            // If the handler registered for this id is not a TalerPaymentMethodHandler, the cast
            // throws, and the catch below reports the booking as failed.
            var handler = (TalerPaymentMethodHandler)_handlers[pmi];
            var payment = await _paymentService.AddPayment(TalerPaymentListener.CreateSettledPayment(invoice, handler, details), new HashSet<string> { details.OrderId });
            // A null result from AddPayment skips the update event and the log, but the method
            // still returns true.
            if (payment != null)
            {
                _eventAggregator.Publish(new InvoiceNeedUpdateEvent(invoice.Id));
                _logger.LogInformation("Recorded payment of order {OrderId}: it was already paid on the replaced backend {MerchantBaseUrl}",
                    details.OrderId, asset.MerchantBaseUrl);
            }
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Order {OrderId} is paid on the replaced backend {MerchantBaseUrl} but its payment could not be recorded",
                details.OrderId, asset.MerchantBaseUrl);
            return false;
        }
    }

    /// <summary>
    /// Marks the prompt inactive, saves it and publishes an update event. Failures are logged and
    /// swallowed, so the caller's counter stays incremented even when saving fails.
    /// </summary>
    private async Task DeactivatePromptAsync(InvoiceEntity invoice, PaymentPrompt prompt)
    {
        try
        {
            // Inactive is set on the in-memory prompt before saving. If UpdatePrompt throws, the
            // object stays marked inactive while storage does not.
            prompt.Inactive = true;
            await _invoiceRepository.UpdatePrompt(invoice.Id, prompt);
            _eventAggregator.Publish(new InvoiceNeedUpdateEvent(invoice.Id));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not deactivate Taler prompt of invoice {InvoiceId}", invoice.Id);
        }
    }

    /// <summary>Picks the activated Taler prompts whose order belongs to the replaced
    /// backend. Pure (no I/O) for testing.</summary>
    public static List<(InvoiceEntity Invoice, PaymentPrompt Prompt, TalerPaymentMethodDetails Details)> SelectPromptsToAbandon(
        IEnumerable<InvoiceEntity> invoices, PaymentMethodId paymentMethodId, TalerAssetConfigurationItem oldAsset)
    {
        var result = new List<(InvoiceEntity, PaymentPrompt, TalerPaymentMethodDetails)>();
        foreach (var invoice in invoices)
        {
            var prompt = invoice?.GetPaymentPrompt(paymentMethodId);
            // Skips null invoices, invoices without a prompt for this method, prompts not yet
            // activated, and prompts without details.
            if (invoice == null || prompt is not { Activated: true, Details: not null })
                continue;
            TalerPaymentMethodDetails? details;
            // Details that fail to deserialize skip only this invoice instead of aborting the
            // whole selection.
            try { details = prompt.Details.ToObject<TalerPaymentMethodDetails>(Serializer); }
            catch (Newtonsoft.Json.JsonSerializationException) { continue; }
            // The backend check is made against the old asset, so prompts whose order was created
            // on the replaced backend are kept. A blank order id is excluded because it cannot be
            // deleted or probed.
            if (details != null && !string.IsNullOrWhiteSpace(details.OrderId)
                && TalerPaymentListener.IsPromptBackendCurrent(details, oldAsset))
                result.Add((invoice, prompt, details));
        }
        return result;
    }
}

/// <summary>
/// Counts of orders whose prompt was deactivated, whose payment was booked and then deactivated,
/// and that were left monitored.
/// </summary>
public record TalerStaleOrderCleanupResult(int Deactivated, int Settled, int KeptMonitoring);

/// <summary>
/// Deactivate follows a delete or a Gone probe, SettleThenDeactivate follows a Paid probe, and
/// KeepMonitoring follows everything else.
/// </summary>
public enum TalerStaleOrderFate
{
    Deactivate,
    SettleThenDeactivate,
    KeepMonitoring,
}

/// <summary>
/// Gone leads to deactivation and Paid to booking the payment first. StillPending and Unavailable
/// both leave the order monitored.
/// </summary>
public enum TalerStaleOrderProbeResult
{
    Paid,
    StillPending,
    Gone,
    Unavailable,
}
