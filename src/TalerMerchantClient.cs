/*
 * Reads and deletes single orders through a Taler merchant backend's private order endpoint,
 * authenticated with a bearer token. Both calls go through SendOrderRequestAsync, which hands back
 * only a successful response. It maps 404 to TalerOrderNotFoundException and every other failure
 * to an HttpRequestException carrying the status. GetOrderStatusAsync then parses the JSON body
 * into a TalerOrderStatus, while DeleteOrderAsync needs nothing beyond success.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;

namespace BTCPayServer.Plugins.Taler.Services;

/// <summary>
/// Calls a Taler merchant backend's private order API with the instance's access token.
/// </summary>
public class TalerMerchantClient(HttpClient httpClient)
{
    public async Task<TalerOrderStatus> GetOrderStatusAsync(string baseUrl, string instanceId, string apiToken, string orderId, CancellationToken cancellationToken)
    {
        using var response = await SendOrderRequestAsync(HttpMethod.Get, baseUrl, instanceId, apiToken, orderId, cancellationToken);
        var json = JObject.Parse(await response.Content.ReadAsStringAsync(cancellationToken));
        // An amount such as KUDOS:5.5 is the currency and the value.
        var amount = ((string?)json.SelectToken("contract_terms.amount") ?? (string?)json["total_amount"])?.Split(':', 2);
        // KUDOS:5.5 gives Amount 5.5 and Currency KUDOS, while a string without a colon gives both
        // null. Only order_status paid, not claimed, sets Paid.
        return new TalerOrderStatus(
            orderId,
            (string?)json["taler_pay_uri"] ?? string.Empty,
            (string?)json["order_status"] == "paid",
            amount is [_, var value] ? decimal.Parse(value, CultureInfo.InvariantCulture) : null,
            amount is [var currency, _] ? currency : null);
    }

    /// <summary>The backend refuses with 409 an order that is already claimed or paid.</summary>
    public async Task DeleteOrderAsync(string baseUrl, string instanceId, string apiToken, string orderId, CancellationToken cancellationToken)
    {
        // The body is ignored. A 409 refusal arrives as an HttpRequestException with status
        // Conflict.
        using var response = await SendOrderRequestAsync(HttpMethod.Delete, baseUrl, instanceId, apiToken, orderId, cancellationToken);
    }

    private async Task<HttpResponseMessage> SendOrderRequestAsync(HttpMethod method, string baseUrl, string instanceId, string apiToken, string orderId, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(method,
            $"{baseUrl.TrimEnd('/')}/instances/{Uri.EscapeDataString(instanceId)}/private/orders/{Uri.EscapeDataString(orderId)}");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiToken);
        var response = await httpClient.SendAsync(request, cancellationToken);
        if (response.IsSuccessStatusCode)
            return response;
        // Disposed here because the caller never receives it; StatusCode stays readable for the
        // exception.
        response.Dispose();
        throw response.StatusCode == HttpStatusCode.NotFound
            ? new TalerOrderNotFoundException(orderId)
            : new HttpRequestException($"The Taler backend answered {(int)response.StatusCode} for order {orderId}", null, response.StatusCode);
    }
}
