using System;

namespace BTCPayServer.Plugins.Taler.Services;

/// <summary>
/// One row of the merchant order list, as reported by the Taler merchant backend's
/// <c>GET /orders</c> endpoint.
/// </summary>
/// <param name="OrderId">The merchant-scoped order id.</param>
/// <param name="Paid">Whether the merchant has seen full payment.</param>
/// <param name="Refundable">Whether the order is still refundable.</param>
/// <param name="Wired">
/// Whether the exchange has wired the funds to the merchant's deposit account.
/// </param>
/// <param name="RefundPending">
/// Whether a refund is awaiting the buyer's approval.
/// </param>
/// <param name="PaymentFailed">Whether the most recent payment attempt failed.</param>
/// <param name="Refunded">Whether any refund has been granted on the order.</param>
/// <param name="OrderStatus">
/// The merchant backend's order status as a wire string.
/// </param>
/// <param name="Amount">Total order amount as sent in the order contract (e.g. <c>EUR:1.50</c>).</param>
/// <param name="RefundAmount">Refunded portion, same formatting, when refunded.</param>
/// <param name="PendingRefundAmount">Refund amount still awaiting buyer approval, when
/// <paramref name="RefundPending"/> is set.</param>
/// <param name="CreatedAt">Order creation time.</param>
/// <param name="OrderStatusUrl">Customer-facing order status page, when present.</param>
public record TalerOrderSummary(
	string OrderId,
	bool Paid,
	bool Refundable,
	bool Wired,
	bool RefundPending,
	bool PaymentFailed,
	bool Refunded,
	string OrderStatus,
	string Amount,
	string? RefundAmount,
	string? PendingRefundAmount,
	DateTimeOffset? CreatedAt,
	string? OrderStatusUrl = null);
