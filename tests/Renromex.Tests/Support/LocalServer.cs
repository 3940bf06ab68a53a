/*
 * Runs an in-process ASP.NET Core app on a loopback port the OS picks. It records each request
 * line in a shared list and serves endpoints that echo the request, return a chosen status code,
 * issue a fixed token and check that token as a bearer header. StartAsync starts the app, reads
 * the bound address back from the server, and hands out the wrapper, which callers dispose to stop
 * it.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Renromex.Tests.Support;

/// <summary>A small HTTP server on 127.0.0.1 that the test starts: it answers with what it was sent.</summary>
internal sealed class LocalServer : IAsyncDisposable
{
    private readonly WebApplication _app;

    private LocalServer(WebApplication app, string address)
    {
        _app = app;
        Address = address;
    }

    public string Address { get; }

    /// <summary>Every request heard, as "METHOD path?query".</summary>
    public List<string> Heard { get; } = [];

    public static async Task<LocalServer> StartAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        // Port 0 asks the OS for a free port, so the real address is known only after the app
        // starts.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var app = builder.Build();
        // Assigned only after the app starts; the middleware reads it on each request.
        LocalServer? server = null;
        app.Use(async (context, next) =>
        {
            // Requests can be handled on several threads at once, so additions lock on the list
            // itself.
            lock (server!.Heard)
            {
                server.Heard.Add($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString}");
            }

            await next(context);
        });
        // Echoes the request: its method, path, query, headers and body, as JSON.
        app.Map("/echo/{**rest}", async (HttpContext context) =>
        {
            using var reader = new StreamReader(context.Request.Body);
            string body = await reader.ReadToEndAsync();
            // Header names are lowercased, so tests can look them up whatever case the client
            // sent.
            return Results.Json(new
            {
                method = context.Request.Method,
                path = context.Request.Path.Value,
                query = context.Request.Query.ToDictionary(pair => pair.Key, pair => pair.Value.ToString()),
                headers = context.Request.Headers.ToDictionary(pair => pair.Key.ToLowerInvariant(), pair => pair.Value.ToString()),
                body,
            });
        });
        // For example, GET /status/404 answers with an empty 404.
        app.MapGet("/status/{code:int}", (int code) => Results.StatusCode(code));
        app.MapGet("/token", () => Results.Json(new { token = "t-123" }));
        // Only the exact token that /token hands out passes; any other header value gets 401.
        app.MapGet("/secured", (HttpContext context) =>
            context.Request.Headers.Authorization == "Bearer t-123" ? Results.Json(new { ok = true }) : Results.StatusCode(401));
        await app.StartAsync();
        string address = app.Services.GetRequiredService<IServer>().Features.GetRequiredFeature<IServerAddressesFeature>().Addresses.First();
        server = new LocalServer(app, address.TrimEnd('/'));
        return server;
    }

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}
