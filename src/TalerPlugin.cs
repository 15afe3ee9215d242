/*
 * Wires the plugin into the host's services. It reads the host configuration's Taler section into
 * TalerPluginConfiguration and registers it, along with the merchant client on a factory-managed
 * HttpClient and the stale-order cleaner. For every configured asset it also adds one payment
 * method handler and one pay link extension, keyed by that asset's payment method id.
 */
using BTCPayServer.Abstractions.Models;
using BTCPayServer.Payments;
using BTCPayServer.Plugins.Taler.Configuration;
using BTCPayServer.Plugins.Taler.Services;
using BTCPayServer.Plugins.Taler.Services.Payments;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BTCPayServer.Plugins.Taler;

public class TalerPlugin : BaseBTCPayServerPlugin
{
    /// <summary>
    /// Registers the plugin's services, and a payment method handler and link for each asset in the
    /// host configuration's <c>Taler</c> section.
    /// </summary>
    public override void Execute(IServiceCollection services)
    {
        // No provider exists yet, so the configuration is looked up among registered instances.
        // One added by type or factory is not found, the last instance wins, and with none the
        // plugin registers no assets.
        var configuration = services.Select(d => d.ImplementationInstance).OfType<IConfiguration>().LastOrDefault();
        var talerConfiguration = configuration?.GetSection("Taler").Get<TalerPluginConfiguration>() ?? new TalerPluginConfiguration();
        services.AddSingleton(talerConfiguration);
        services.AddHttpClient<TalerMerchantClient>();
        services.AddTransient<TalerStaleBackendOrderCleaner>();
        foreach (var asset in talerConfiguration.AssetConfigurationItems.Values)
        {
            var paymentMethodId = asset.GetPaymentMethodId();
            services.AddSingleton<IPaymentMethodHandler>(new TalerPaymentMethodHandler(paymentMethodId));
            services.AddSingleton<IPaymentLinkExtension>(new TalerPaymentLinkExtension(paymentMethodId));
        }
    }
}
