namespace BTCPayServer.Plugins.Taler.Services;

/// <summary>Access token response from the Taler backend.</summary>
public record TalerTokenResponse(string AccessToken);



/// <summary>Thrown when an order is not found at the Taler backend.</summary>
public sealed class TalerOrderNotFoundException : HttpRequestException
{
    /// <summary>The order id that was not found at the backend.</summary>
    public string? OrderId { get; }

    public TalerOrderNotFoundException(string orderId) : base($"Order {orderId} was not found at the Taler backend")
    {
        OrderId = orderId;
    }
}
