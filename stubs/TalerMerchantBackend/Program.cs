// A working replacement for a Taler merchant backend, which can't be had here: it keeps orders per
// instance in memory and answers the merchant API's order calls, plus the wallet's claim and pay
// that put an order in the states the plugin meets. Start it with --urls http://127.0.0.1:PORT --Token TOKEN.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

public static class TalerMerchantBackend
{
    private sealed class Order(string amount, string? summary)
    {
        public string Amount { get; } = amount;
        public string? Summary { get; } = summary;
        public string Status { get; set; } = "unpaid";
    }

    public static Task Main(string[] args) => Create(args).RunAsync();

    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var token = app.Configuration["Token"] ?? throw new InvalidOperationException("Set the access token with --Token");
        var orders = new ConcurrentDictionary<(string Instance, string OrderId), Order>();

        var instancePrivate = app.MapGroup("/instances/{instance}/private").AddEndpointFilter(async (context, next) =>
            context.HttpContext.Request.Headers.Authorization == $"Bearer {token}" ? await next(context) : Results.Unauthorized());

        instancePrivate.MapPost("/orders", (string instance, JsonObject body) =>
        {
            var order = body["order"];
            var amount = (string?)order?["amount"];
            if (amount is null)
                return Results.BadRequest();
            var orderId = (string?)order?["order_id"] ?? Guid.NewGuid().ToString("N");
            return orders.TryAdd((instance, orderId), new Order(amount, (string?)order?["summary"]))
                ? Results.Ok(new { order_id = orderId })
                : Results.Conflict();
        });

        // Answers hold only the fields the plugin reads; a real merchant backend's order status
        // carries more, such as order_status_url.
        instancePrivate.MapGet("/orders/{orderId}", (HttpRequest request, string instance, string orderId) =>
            !orders.TryGetValue((instance, orderId), out var order) ? Results.NotFound()
            : order.Status == "unpaid" ? Results.Ok(new
            {
                order_status = order.Status,
                taler_pay_uri = $"{(request.IsHttps ? "taler" : "taler+http")}://pay/{request.Host}{request.PathBase}/instances/{instance}/{orderId}/",
                total_amount = order.Amount,
            })
            : Results.Ok(new
            {
                order_status = order.Status,
                contract_terms = new { order_id = orderId, amount = order.Amount, summary = order.Summary },
            }));

        instancePrivate.MapDelete("/orders/{orderId}", (string instance, string orderId) =>
            !orders.TryGetValue((instance, orderId), out var order) ? Results.NotFound()
            : order.Status != "unpaid" ? Results.Conflict()
            : orders.TryRemove((instance, orderId), out _) ? Results.NoContent() : Results.NotFound());

        // Claim and pay need no body here, whereas a real merchant backend wants a nonce to claim
        // and the wallet's coins to pay.
        app.MapPost("/instances/{instance}/orders/{orderId}/claim", (string instance, string orderId) =>
            SetStatus(instance, orderId, "unpaid", "claimed"));
        app.MapPost("/instances/{instance}/orders/{orderId}/pay", (string instance, string orderId) =>
            SetStatus(instance, orderId, "claimed", "paid"));

        IResult SetStatus(string instance, string orderId, string from, string to)
        {
            if (!orders.TryGetValue((instance, orderId), out var order))
                return Results.NotFound();
            lock (order)
            {
                if (order.Status != from)
                    return Results.Conflict();
                order.Status = to;
            }
            return Results.Ok();
        }

        return app;
    }
}
