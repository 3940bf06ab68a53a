namespace Jalronor.Sdk.Desktop.OAuth.Duende.Tokens;

using Jalronor.Sdk.Desktop.Network;
using Jalronor.Sdk.Desktop.OAuth.Duende.DependencyInjection;
using Jalronor.Sdk.Desktop.OAuth.Settings;
using Jalronor.Sdk.Desktop.OAuth.Tokens;
using global::Duende.IdentityModel;
using global::Duende.IdentityModel.Client;
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

internal sealed partial class DuendeOAuthTokens
{
    /// <summary>
    /// The flows that need the person wait for them at most <see cref="DuendeOAuthOptions.BrowserTimeout"/>: the
    /// browser's return for the authorization code and implicit flows, the approval for the device code flow.
    /// Past it no token comes and the provider counts as unreachable.
    /// </summary>
    public async Task<OAuthTokenOutcome> RequestAsync(OAuthClientSettings settings, OAuthSecrets secrets, IExternalBrowser browser, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(secrets);
        ArgumentNullException.ThrowIfNull(browser);

        HttpClient client = _http.CreateClient(DesktopOAuthBuilderExtensions.HttpClientName);
        string? authorize = settings.AuthorizationEndpoint;
        string? token = settings.TokenEndpoint;
        string? device = settings.DeviceAuthorizationEndpoint;
        if (settings.UsesDiscovery)
        {
            DiscoveryDocumentResponse discovery = await client.GetDiscoveryDocumentAsync(settings.Issuer, cancellationToken).ConfigureAwait(false);
            if (discovery.IsError)
            {
                return OAuthTokenOutcome.Failed(new OAuthTokenFailure { Refusal = OAuthRefusal.Unreachable, Description = discovery.Error });
            }
            authorize = discovery.AuthorizeEndpoint;
            token = discovery.TokenEndpoint;
            device = discovery.DeviceAuthorizationEndpoint;
        }

        switch (settings.Flow)
        {
            case OAuthFlow.ClientCredentials:
                return Outcome(await client.RequestClientCredentialsTokenAsync(new ClientCredentialsTokenRequest
                {
                    Address = token,
                    ClientId = settings.ClientId,
                    ClientSecret = secrets.ClientSecret,
                    ClientCredentialStyle = Style(settings, secrets),
                    Scope = settings.Scope,
                    Parameters = Extra(settings),
                }, cancellationToken).ConfigureAwait(false));
            case OAuthFlow.Password:
                return Outcome(await client.RequestPasswordTokenAsync(new PasswordTokenRequest
                {
                    Address = token,
                    ClientId = settings.ClientId,
                    ClientSecret = secrets.ClientSecret,
                    ClientCredentialStyle = Style(settings, secrets),
                    // The settings' TryCreate refuses a password client without a username.
                    UserName = settings.Username!,
                    Password = secrets.Password,
                    Scope = settings.Scope,
                    Parameters = Extra(settings),
                }, cancellationToken).ConfigureAwait(false));
            case OAuthFlow.DeviceCode:
                return await DeviceCodeAsync(client, settings, secrets, device, token, browser, cancellationToken).ConfigureAwait(false);
            default:
                return await ThroughBrowserAsync(client, settings, secrets, authorize, token, browser, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The authorization code flow with PKCE (RFC 7636, S256), or the implicit flow; the browser returns to
    /// loopback listeners that are opened for this one request.
    /// </summary>
    private async Task<OAuthTokenOutcome> ThroughBrowserAsync(HttpClient client, OAuthClientSettings settings, OAuthSecrets secrets,
        string? authorize, string? token, IExternalBrowser browser, CancellationToken cancellationToken)
    {
        if (authorize is null)
        {
            return OAuthTokenOutcome.Failed(new OAuthTokenFailure { Refusal = OAuthRefusal.Unreachable, Description = "No authorization endpoint is known." });
        }

        IReadOnlyList<LoopbackListener> listeners;
        try
        {
            listeners = LoopbackListener.Open(settings.RedirectHost, settings.RedirectPort);
        }
        catch (SocketException e)
        {
            return OAuthTokenOutcome.Failed(new OAuthTokenFailure { Refusal = OAuthRefusal.Unreachable, Description = e.Message });
        }

        try
        {
            bool code = settings.Flow == OAuthFlow.AuthorizationCode;
            string host = settings.RedirectHost == OAuthRedirectHost.Localhost ? "localhost" : "127.0.0.1";
            string redirect = $"http://{host}:{listeners[0].Port.ToString(CultureInfo.InvariantCulture)}{settings.RedirectPath}";
            string state = CryptoRandom.CreateUniqueId();
            string verifier = CryptoRandom.CreateUniqueId();
            string address = new RequestUrl(authorize).CreateAuthorizeUrl(
                clientId: settings.ClientId,
                responseType: code ? OidcConstants.ResponseTypes.Code : OidcConstants.ResponseTypes.Token,
                scope: settings.Scope,
                redirectUri: redirect,
                state: state,
                codeChallenge: code ? Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))) : null,
                codeChallengeMethod: code ? OidcConstants.CodeChallengeMethods.Sha256 : null,
                extra: Extra(settings));
            await browser.OpenAsync(new Uri(address), cancellationToken).ConfigureAwait(false);

            AuthorizeResponse returned;
            using (CancellationTokenSource timeout = new(_options.BrowserTimeout, _clock))
            using (CancellationTokenSource waiting = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeout.Token))
            {
                try
                {
                    returned = await LoopbackReturn.WaitAsync(listeners, settings.RedirectPath, _options.ProductName,
                        CultureInfo.CurrentUICulture, waiting.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    return OAuthTokenOutcome.Failed(new OAuthTokenFailure { Refusal = OAuthRefusal.Unreachable });
                }
            }

            // A return without the state sent is not the answer to this request (RFC 6749, §10.12).
            if (!string.Equals(returned.State, state, StringComparison.Ordinal))
            {
                return OAuthTokenOutcome.Failed(new OAuthTokenFailure { Refusal = OAuthRefusal.Unreachable, Description = "The browser returned another state than the one sent." });
            }
            if (returned.IsError)
            {
                return OAuthTokenOutcome.Failed(new OAuthTokenFailure { Refusal = OAuthRefusal.Refused, Error = returned.Error, Description = returned.ErrorDescription });
            }
            if (!code)
            {
                return Issued(returned.AccessToken, null, null, returned.ExpiresIn);
            }
            if (string.IsNullOrEmpty(returned.Code))
            {
                return OAuthTokenOutcome.Failed(new OAuthTokenFailure { Refusal = OAuthRefusal.Unreachable });
            }

            return Outcome(await client.RequestAuthorizationCodeTokenAsync(new AuthorizationCodeTokenRequest
            {
                Address = token,
                ClientId = settings.ClientId,
                ClientSecret = secrets.ClientSecret,
                ClientCredentialStyle = Style(settings, secrets),
                Code = returned.Code,
                RedirectUri = redirect,
                CodeVerifier = verifier,
                Parameters = Extra(settings),
            }, cancellationToken).ConfigureAwait(false));
        }
        finally
        {
            foreach (LoopbackListener listener in listeners)
            {
                await listener.DisposeAsync().ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// The device authorization grant (RFC 8628): the verification page is shown in the browser, and the token
    /// endpoint is asked at the provider's interval until the person has approved or refused.
    /// </summary>
    private async Task<OAuthTokenOutcome> DeviceCodeAsync(HttpClient client, OAuthClientSettings settings, OAuthSecrets secrets,
        string? device, string? token, IExternalBrowser browser, CancellationToken cancellationToken)
    {
        DeviceAuthorizationResponse authorization = await client.RequestDeviceAuthorizationAsync(new DeviceAuthorizationRequest
        {
            Address = device,
            ClientId = settings.ClientId,
            ClientSecret = secrets.ClientSecret,
            ClientCredentialStyle = Style(settings, secrets),
            Scope = settings.Scope,
            Parameters = Extra(settings),
        }, cancellationToken).ConfigureAwait(false);
        if (authorization.IsError)
        {
            return Failed(authorization, authorization.ErrorDescription);
        }
        if (authorization.DeviceCode is null
            || !Uri.TryCreate(authorization.VerificationUriComplete ?? authorization.VerificationUri, UriKind.Absolute, out Uri? page))
        {
            return OAuthTokenOutcome.Failed(new OAuthTokenFailure { Refusal = OAuthRefusal.Unreachable });
        }
        await browser.OpenAsync(page, cancellationToken).ConfigureAwait(false);

        using CancellationTokenSource timeout = new(_options.BrowserTimeout, _clock);
        using CancellationTokenSource waiting = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeout.Token);
        // The provider's interval defaults to five seconds; each slow_down adds five more (RFC 8628, §3.5).
        TimeSpan interval = TimeSpan.FromSeconds(authorization.Interval);
        try
        {
            while (true)
            {
                await Task.Delay(interval, _clock, waiting.Token).ConfigureAwait(false);
                TokenResponse response = await client.RequestDeviceTokenAsync(new DeviceTokenRequest
                {
                    Address = token,
                    ClientId = settings.ClientId,
                    ClientSecret = secrets.ClientSecret,
                    ClientCredentialStyle = Style(settings, secrets),
                    DeviceCode = authorization.DeviceCode,
                    Parameters = Extra(settings),
                }, waiting.Token).ConfigureAwait(false);
                if (response.Error == OidcConstants.TokenErrors.SlowDown)
                {
                    interval += TimeSpan.FromSeconds(5);
                }
                else if (response.Error != OidcConstants.TokenErrors.AuthorizationPending)
                {
                    return Outcome(response);
                }
            }
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            return OAuthTokenOutcome.Failed(new OAuthTokenFailure { Refusal = OAuthRefusal.Unreachable });
        }
    }

    /// <summary>
    /// A client with no secret is a public one, which names itself in the body.
    /// </summary>
    private static ClientCredentialStyle Style(OAuthClientSettings settings, OAuthSecrets secrets) =>
        settings.SecretPlacement == OAuthSecretPlacement.Header && secrets.ClientSecret is not null
            ? ClientCredentialStyle.AuthorizationHeader
            : ClientCredentialStyle.PostBody;

    /// <summary>
    /// A new list for each request, since a request adds its own parameters to it; the audience setting wins over
    /// an extra parameter of that name.
    /// </summary>
    private static Parameters Extra(OAuthClientSettings settings)
    {
        Parameters parameters = new(settings.ExtraParameters);
        if (settings.Audience is not null)
        {
            parameters.Add("audience", settings.Audience, ParameterReplaceBehavior.All);
        }
        return parameters;
    }

    /// <summary>
    /// A provider refuses with its JSON error, on a 400 or on another status (401 for invalid_client, RFC 6749,
    /// §5.2); anything else is a provider that could not be reached or read.
    /// </summary>
    private static OAuthTokenOutcome Failed(ProtocolResponse response, string? description)
    {
        string? error = response.ErrorType == ResponseErrorType.Protocol ? response.Error : response.TryGet(OidcConstants.TokenResponse.Error);
        return OAuthTokenOutcome.Failed(error is not null
            ? new OAuthTokenFailure { Refusal = OAuthRefusal.Refused, Error = error, Description = description }
            : new OAuthTokenFailure { Refusal = OAuthRefusal.Unreachable, Description = response.Error });
    }

    private OAuthTokenOutcome Outcome(TokenResponse response) =>
        response.IsError
            ? Failed(response, response.ErrorDescription)
            : Issued(response.AccessToken, response.RefreshToken, response.IdentityToken, response.ExpiresIn);

    private OAuthTokenOutcome Issued(string? accessToken, string? refreshToken, string? identityToken, int expiresIn) =>
        string.IsNullOrEmpty(accessToken)
            ? OAuthTokenOutcome.Failed(new OAuthTokenFailure { Refusal = OAuthRefusal.Unreachable })
            : OAuthTokenOutcome.Issued(new OAuthToken
            {
                AccessToken = accessToken,
                RefreshToken = refreshToken,
                IdentityToken = identityToken,
                ExpiresAt = expiresIn > 0 ? _clock.GetUtcNow().AddSeconds(expiresIn) : null,
                Claims = identityToken is null ? [] : IdentityClaims.Of(identityToken),
            });
}
