// A plain stand-in for BTCPay Server, the host that loads the plugin: payment rows and the blob serializer.
using BTCPayServer.Payments;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BTCPayServer.Data;

public enum PaymentStatus
{
    Processing,
    Settled,
}

public class PaymentData
{
    public required string Id { get; init; }
    public required string InvoiceDataId { get; init; }
    public required PaymentMethodId PaymentMethodId { get; init; }
    public PaymentStatus Status { get; init; }
    public decimal Amount { get; init; }
    public string? Currency { get; init; }
    public JToken? Details { get; init; }
}

public static class BlobSerializer
{
    public static (JsonSerializerSettings, JsonSerializer) CreateSerializer()
    {
        var settings = new JsonSerializerSettings();
        return (settings, JsonSerializer.Create(settings));
    }
}
