namespace Jalronor.Sdk.Desktop.OAuth.Duende.Tokens;

using Jalronor.Sdk.Desktop.OAuth.Duende.DependencyInjection;
using Jalronor.Sdk.Desktop.OAuth.Settings;
using Jalronor.Sdk.Desktop.OAuth.Tokens;
using global::Duende.IdentityModel.Client;
using Microsoft.Extensions.Options;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Asks the identity provider for tokens through Duende.IdentityModel, on the named client
/// <see cref="DesktopOAuthBuilderExtensions.HttpClientName"/>.
/// </summary>
internal sealed partial class DuendeOAuthTokens : IOAuthTokens
{
    private readonly IHttpClientFactory _http;
    private readonly TimeProvider _clock;
    private readonly DuendeOAuthOptions _options;

    public DuendeOAuthTokens(IHttpClientFactory http, TimeProvider clock, IOptions<DuendeOAuthOptions> options)
    {
        ArgumentNullException.ThrowIfNull(http);
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(options);
        _http = http;
        _clock = clock;
        _options = options.Value;
    }

    /// <summary>
    /// A provider that issues no new refresh token or identity token leaves the ones it renewed
    /// with in place (RFC 6749, §6).
    /// </summary>
    public async Task<OAuthTokenOutcome> RefreshAsync(OAuthClientSettings settings, OAuthSecrets secrets, OAuthToken token, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(secrets);
        ArgumentNullException.ThrowIfNull(token);
        if (token.RefreshToken is null)
        {
            return OAuthTokenOutcome.Failed(new OAuthTokenFailure { Refusal = OAuthRefusal.Refused });
        }

        HttpClient client = _http.CreateClient(DesktopOAuthBuilderExtensions.HttpClientName);
        string? address = settings.TokenEndpoint;
        if (settings.UsesDiscovery)
        {
            DiscoveryDocumentResponse discovery = await client.GetDiscoveryDocumentAsync(settings.Issuer, cancellationToken).ConfigureAwait(false);
            if (discovery.IsError)
            {
                return OAuthTokenOutcome.Failed(new OAuthTokenFailure { Refusal = OAuthRefusal.Unreachable, Description = discovery.Error });
            }
            address = discovery.TokenEndpoint;
        }

        TokenResponse response = await client.RequestRefreshTokenAsync(new RefreshTokenRequest
        {
            Address = address,
            ClientId = settings.ClientId,
            ClientSecret = secrets.ClientSecret,
            ClientCredentialStyle = Style(settings, secrets),
            RefreshToken = token.RefreshToken,
            Scope = settings.Scope,
            Parameters = new Parameters(settings.ExtraParameters),
        }, cancellationToken).ConfigureAwait(false);

        if (response.IsError)
        {
            return OAuthTokenOutcome.Failed(response.ErrorType == ResponseErrorType.Protocol
                ? new OAuthTokenFailure { Refusal = OAuthRefusal.Refused, Error = response.Error, Description = response.ErrorDescription }
                : new OAuthTokenFailure { Refusal = OAuthRefusal.Unreachable, Description = response.Error });
        }

        return Issued(response.AccessToken, response.RefreshToken ?? token.RefreshToken,
            response.IdentityToken ?? token.IdentityToken, response.ExpiresIn);
    }
}
