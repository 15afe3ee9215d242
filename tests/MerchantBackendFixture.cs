/*
 * Base for test classes that need a live merchant backend. xUnit calls InitializeAsync first,
 * which starts TalerMerchantBackend in this process and records its URL, and calls DisposeAsync
 * last. The helpers create orders through the private API with the shared token and replay a
 * wallet's claim, then pay; any non-success answer throws.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Builder;

namespace Taler.Tests;

/// <summary>Runs the merchant backend stand-in on 127.0.0.1 for the duration of a test class.</summary>
public abstract class MerchantBackendFixture : IAsyncLifetime
{
    protected const string Token = "secret-token:test";
    /// <summary>
    /// Port 0 lets the system pick a free port, and the real address is known only after
    /// StartAsync.
    /// </summary>
    private readonly WebApplication _backend = TalerMerchantBackend.Create(["--urls", "http://127.0.0.1:0", "--Token", Token]);
    private readonly HttpClient _http = new();
    protected string BackendUrl { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        await _backend.StartAsync();
        // The trailing slash lets the helpers append instances/... directly.
        BackendUrl = _backend.Urls.Single() + "/";
    }

    public async Task DisposeAsync()
    {
        _http.Dispose();
        await _backend.DisposeAsync();
    }

    protected async Task CreateOrderAsync(string instance, string orderId, string amount)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, $"{BackendUrl}instances/{instance}/private/orders")
        {
            Content = JsonContent.Create(new { order = new { order_id = orderId, amount, summary = "Test order" } }),
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
        (await _http.SendAsync(request)).EnsureSuccessStatusCode();
    }

    /// <summary>What the customer's wallet does: claim, then pay.</summary>
    protected async Task WalletAsync(string instance, string orderId, string action)
        => (await _http.PostAsync($"{BackendUrl}instances/{instance}/orders/{orderId}/{action}", null)).EnsureSuccessStatusCode();
}
