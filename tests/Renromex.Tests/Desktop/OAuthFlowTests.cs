using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using Jalronor.Sdk.Desktop.Network;
using Jalronor.Sdk.Desktop.OAuth.Settings;
using Jalronor.Sdk.Desktop.OAuth.Tokens;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Renromex.Tests.Support;

namespace Renromex.Tests.Desktop;

/// <summary>A token asked for in the desktop app, from <see cref="IdentityProvider"/>.</summary>
public sealed class OAuthFlowTests
{
    [Fact]
    public async Task The_authorization_code_flow_redeems_the_code_the_browser_brings_back_to_the_loopback_listener()
    {
        await using var app = await DesktopApp.StartAsync();
        await using var provider = await IdentityProvider.StartAsync();
        var browser = new Browser();
        var settings = new OAuthClientSettings
        {
            Flow = OAuthFlow.AuthorizationCode,
            AuthorizationEndpoint = provider.Address + "/authorize",
            TokenEndpoint = provider.Address + "/token",
            ClientId = "desk",
            Scope = "api",
        };

        // No secrets are given, so the token can be issued only if the verifier the app sends
        // matches the challenge from the authorize call.
        var outcome = await app.Services.GetRequiredService<IOAuthTokens>().RequestAsync(settings, new OAuthSecrets(), browser, default);

        // a-1 is issued only for the code c-1 with a verifier whose hash matches the challenge, so
        // this also shows the app used S256 correctly.
        Assert.Equal("a-1", outcome.Token?.AccessToken);
        // The loopback listener answers the browser with an HTML page once it has the code.
        Assert.Contains("<!doctype html>", await browser.Returned!);
    }

    /// <summary>Does a browser's part: follows the provider's redirect to the loopback return, and goes on
    /// without waiting for that page, as the app waits for the return only once the browser is open.</summary>
    private sealed class Browser : IExternalBrowser
    {
        /// <summary>
        /// Null until OpenAsync has run; after that it is the still-running fetch of the return
        /// page.
        /// </summary>
        public Task<string>? Returned { get; private set; }

        public async Task OpenAsync(Uri address, CancellationToken cancellationToken)
        {
            // Redirects are not followed, so the Location header is read and the return is made by
            // hand.
            using var http = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false });
            using var answer = await http.GetAsync(address, cancellationToken);
            // The fetch is started and not awaited, so OpenAsync returns while the loopback
            // listener is still waiting on the app.
            Returned = ReturnAsync(answer.Headers.Location!);
        }

        private static async Task<string> ReturnAsync(Uri address)
        {
            using var http = new HttpClient();
            return await http.GetStringAsync(address);
        }
    }

    /// <summary>A small identity provider on 127.0.0.1: /authorize sends the browser back with the code c-1 and
    /// the state, and /token gives the access token a-1 for that code and the verifier of the challenge it saw,
    /// token-1 to the client "app" with the secret "s3cret" by client credentials (to "brief" for 30 s, with the
    /// refresh token r-1), and token-2 for r-1.</summary>
    internal sealed class IdentityProvider : IAsyncDisposable
    {
        private readonly WebApplication _app;
        /// <summary>
        /// Changed only with Interlocked, since token requests can run at the same time.
        /// </summary>
        private int _asked;

        private IdentityProvider(WebApplication app, string address)
        {
            _app = app;
            Address = address;
        }

        public string Address { get; }

        /// <summary>How many token requests came.</summary>
        public int Asked => _asked;

        /// <summary>
        /// Port 0 picks a free port, and the bound address is read back after start.
        /// </summary>
        public static async Task<IdentityProvider> StartAsync()
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            var app = builder.Build();
            IdentityProvider? provider = null;
            // Shared by both handlers: the last authorize call sets it, and it stays null unless
            // the method is S256.
            string? challenge = null;
            app.MapGet("/authorize", (HttpContext context) =>
            {
                var query = context.Request.Query;
                challenge = query["code_challenge_method"] == "S256" ? query["code_challenge"].ToString() : null;
                // The state is escaped again when copied into the redirect so it comes back
                // unchanged.
                return Results.Redirect($"{query["redirect_uri"]}?code=c-1&state={Uri.EscapeDataString(query["state"].ToString())}");
            });
            app.MapPost("/token", async (HttpContext context) =>
            {
                // Every token request is counted, refused ones as well.
                Interlocked.Increment(ref provider!._asked);
                var form = await context.Request.ReadFormAsync();
                if (form["grant_type"] == "client_credentials")
                {
                    // The secret is checked first, so a wrong one gives 401 whatever the client
                    // id; "brief" gets a 30-second token with a refresh token, and an unknown
                    // client id also gets 401.
                    return form["client_secret"] != "s3cret" ? Results.Json(new { error = "invalid_client", error_description = "Unknown client." }, statusCode: 401)
                        : form["client_id"] == "app" ? Results.Json(new { access_token = "token-1", token_type = "Bearer", expires_in = 3600 })
                        : form["client_id"] == "brief" ? Results.Json(new { access_token = "token-1", token_type = "Bearer", expires_in = 30, refresh_token = "r-1" })
                        : Results.Json(new { error = "invalid_client", error_description = "Unknown client." }, statusCode: 401);
                }
                if (form["grant_type"] == "refresh_token")
                {
                    return form["refresh_token"] == "r-1"
                        ? Results.Json(new { access_token = "token-2", token_type = "Bearer", expires_in = 3600 })
                        : Results.Json(new { error = "invalid_grant" }, statusCode: 400);
                }
                // The S256 transform: base64url of the SHA-256 of the ASCII verifier, compared
                // with the challenge from the authorize call; with no S256 challenge the null
                // never equals the computed text, so the code is refused.
                string verified = Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString())));
                return form["grant_type"] == "authorization_code" && form["code"] == "c-1" && verified == challenge
                    ? Results.Json(new { access_token = "a-1", token_type = "Bearer", expires_in = 3600, refresh_token = "r-1" })
                    : Results.Json(new { error = "invalid_grant" }, statusCode: 400);
            });
            await app.StartAsync();
            string address = app.Services.GetRequiredService<IServer>().Features.GetRequiredFeature<IServerAddressesFeature>().Addresses.First();
            // The field is set before returning, and the token handler reads it only when a
            // request comes in.
            return provider = new IdentityProvider(app, address.TrimEnd('/'));
        }

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }
}
