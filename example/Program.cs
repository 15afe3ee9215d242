// Does the host's part around the plugin, as BTCPay Server would: loads the plugin with the given
// JSON file as configuration, shows the invoices' pay links, then saves a new merchant backend and
// abandons the orders still open on the old one.
using BTCPayServer;
using BTCPayServer.Payments;
using BTCPayServer.Plugins.Taler;
using BTCPayServer.Plugins.Taler.Configuration;
using BTCPayServer.Plugins.Taler.Services;
using BTCPayServer.Plugins.Taler.Services.Payments;
using BTCPayServer.Services.Invoices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

// args[0] names a JSON file holding the Taler section the plugin reads, plus the Invoices,
// CurrentServer and NewServer sections read here. A missing argument throws before anything runs.
var configuration = new ConfigurationBuilder().AddJsonFile(Path.GetFullPath(args[0])).Build();
// IConfiguration goes in as an instance because TalerPlugin.Execute finds it by scanning the
// instances already registered in the collection.
var services = new ServiceCollection()
    .AddSingleton<IConfiguration>(configuration)
    .AddLogging(logging => logging.AddSimpleConsole(console => console.SingleLine = true).AddFilter("System.Net.Http", LogLevel.Warning))
    .AddSingleton<InvoiceRepository>()
    .AddSingleton<PaymentService>()
    .AddSingleton<EventAggregator>()
    .AddSingleton<PaymentMethodHandlerDictionary>();
// Execute must come after the configuration is added and before the provider is built. It reads
// the assets from the configuration at this point and registers one handler and one link per
// asset.
new TalerPlugin().Execute(services);
using var provider = services.BuildServiceProvider();

var invoiceRepository = provider.GetRequiredService<InvoiceRepository>();
var assets = provider.GetRequiredService<TalerPluginConfiguration>().AssetConfigurationItems;
var linkExtensions = provider.GetServices<IPaymentLinkExtension>().ToList();
var invoices = new List<InvoiceEntity>();
foreach (var entry in configuration.GetSection("Invoices").GetChildren())
{
    var details = entry.GetSection("Details").Get<TalerPaymentMethodDetails>()!;
    // The prompt's asset code must name an asset in the Taler section, or this lookup fails.
    var paymentMethodId = assets[details.AssetCode].GetPaymentMethodId();
    var invoice = new InvoiceEntity { Id = entry["Id"]! };
    var prompt = new PaymentPrompt { PaymentMethodId = paymentMethodId, Activated = true, Details = JToken.FromObject(details) };
    invoice.Prompts.Add(prompt);
    invoiceRepository.AddInvoice(invoice);
    invoices.Add(invoice);
    // Only the extension registered for this payment method is asked. When there is none, or when
    // it rejects the prompt's pay URI, the line says no pay link.
    var link = linkExtensions.FirstOrDefault(l => l.PaymentMethodId == paymentMethodId)?.GetPaymentLink(prompt, null);
    Console.WriteLine($"Invoice {invoice.Id}: {link ?? "no pay link"}");
}

// With no CurrentServer section, empty settings count as a first configuration: the backend counts
// as changed and no credentials are cleared.
var current = configuration.GetSection("CurrentServer").Get<TalerServerSettings>() ?? new TalerServerSettings();
var newServer = configuration.GetSection("NewServer");
var newUrl = newServer["MerchantBaseUrl"]!;
var newInstance = newServer["MerchantInstanceId"]!;
var decision = TalerBackendCredentialPolicy.EvaluateBackendChange(current, newUrl, newInstance, newServer.GetValue<bool>("PasswordRetyped"));
Console.WriteLine($"Saving {newUrl} instance {newInstance}: {decision}");
// An unchanged backend leaves every open order alone.
if (!decision.BackendChanged)
    return;

// Orders of prompts on a backend other than the new one are deleted, settled or kept, and the
// printed result counts each outcome.
var result = await provider.GetRequiredService<TalerStaleBackendOrderCleaner>().AbandonPendingOrdersAsync(newUrl, newInstance, CancellationToken.None);
Console.WriteLine(result);
foreach (var invoice in invoices)
{
    var prompt = invoice.Prompts[0];
    var payments = string.Join(", ", invoice.GetPayments(false).Select(p => $"{p.Id} {p.Value} {p.Currency} {p.Status}"));
    Console.WriteLine($"Invoice {invoice.Id}: prompt {(prompt.Inactive ? "inactive" : "still monitored")}, payments: {(payments == "" ? "none" : payments)}");
}
