// A plain stand-in for BTCPay Server, the host that loads the plugin: invoices, prompts and payments, in memory.
using System.Collections.Concurrent;
using BTCPayServer.Data;
using BTCPayServer.Payments;
using Newtonsoft.Json.Linq;

namespace BTCPayServer.Services.Invoices;

public class InvoiceEntity
{
    public required string Id { get; init; }
    public List<PaymentPrompt> Prompts { get; } = new();
    public List<PaymentEntity> Payments { get; } = new();

    public PaymentPrompt? GetPaymentPrompt(PaymentMethodId paymentMethodId)
        => Prompts.FirstOrDefault(p => p.PaymentMethodId == paymentMethodId);

    /// <summary>
    /// accountedOnly is ignored here and all payments come back, whereas BTCPay Server filters to
    /// accounted payments when it is true.
    /// </summary>
    public List<PaymentEntity> GetPayments(bool accountedOnly) => Payments;
}

public class PaymentPrompt
{
    public required PaymentMethodId PaymentMethodId { get; init; }
    public bool Activated { get; set; }
    public bool Inactive { get; set; }
    public JToken? Details { get; set; }
}

public class PaymentEntity
{
    public required string Id { get; init; }
    public required PaymentMethodId PaymentMethodId { get; init; }
    public PaymentStatus Status { get; init; }
    public decimal Value { get; init; }
    public string? Currency { get; init; }
    public JToken? Details { get; init; }
}

public class InvoiceRepository
{
    private readonly ConcurrentDictionary<string, InvoiceEntity> _invoices = new();

    public void AddInvoice(InvoiceEntity invoice) => _invoices[invoice.Id] = invoice;

    public InvoiceEntity? GetInvoice(string invoiceId) => _invoices.GetValueOrDefault(invoiceId);

    public Task<InvoiceEntity[]> GetMonitoredInvoices(PaymentMethodId paymentMethodId, CancellationToken cancellationToken)
        => Task.FromResult(_invoices.Values
            .Where(i => i.GetPaymentPrompt(paymentMethodId) is { Activated: true, Inactive: false })
            .ToArray());

    public Task UpdatePrompt(string invoiceId, PaymentPrompt prompt)
    {
        var invoice = _invoices[invoiceId];
        invoice.Prompts.RemoveAll(p => p.PaymentMethodId == prompt.PaymentMethodId);
        invoice.Prompts.Add(prompt);
        return Task.CompletedTask;
    }
}

public class PaymentService(InvoiceRepository invoiceRepository)
{
    public Task<PaymentEntity?> AddPayment(PaymentData paymentData, HashSet<string> cancelledIds)
    {
        var invoice = invoiceRepository.GetInvoice(paymentData.InvoiceDataId)
            ?? throw new InvalidOperationException($"Invoice {paymentData.InvoiceDataId} not found");
        if (invoice.Payments.Any(p => cancelledIds.Contains(p.Id)))
            return Task.FromResult<PaymentEntity?>(null);
        var payment = new PaymentEntity
        {
            Id = paymentData.Id,
            PaymentMethodId = paymentData.PaymentMethodId,
            Status = paymentData.Status,
            Value = paymentData.Amount,
            Currency = paymentData.Currency,
            Details = paymentData.Details,
        };
        invoice.Payments.Add(payment);
        return Task.FromResult<PaymentEntity?>(payment);
    }
}
