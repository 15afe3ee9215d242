namespace BTCPayServer.Plugins.Taler.Services;

/// <summary>
/// Payment status of an order as reported by the Taler merchant backend.
/// </summary>
/// <param name="OrderId">The order reference the status was queried for.</param>
/// <param name="TalerPayUri">The <c>taler://pay/</c> URI the customer scans to pay.</param>
/// <param name="Paid">Whether the merchant has seen full payment.</param>
/// <param name="Amount">Total order amount, when the merchant could resolve it.</param>
/// <param name="Currency">Currency of <paramref name="Amount"/>.</param>
public record TalerOrderStatus(string OrderId, string TalerPayUri, bool Paid, decimal? Amount, string? Currency);
