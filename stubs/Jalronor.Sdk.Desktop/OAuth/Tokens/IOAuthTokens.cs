// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.OAuth.Tokens), not to be had: written from its callers.
using Jalronor.Sdk.Desktop.Network;
using Jalronor.Sdk.Desktop.OAuth.Settings;

namespace Jalronor.Sdk.Desktop.OAuth.Tokens;

/// <summary>Asks an identity provider for tokens.</summary>
public interface IOAuthTokens
{
    /// <summary>Renews <paramref name="token"/> with its refresh token (RFC 6749, §6).</summary>
    Task<OAuthTokenOutcome> RefreshAsync(OAuthClientSettings settings, OAuthSecrets secrets, OAuthToken token, CancellationToken cancellationToken);

    /// <summary>Gets a new token by the client's own flow (RFC 6749, §4; RFC 8628 for the device code); the flows
    /// that need the person show the identity provider's pages in <paramref name="browser"/>.</summary>
    Task<OAuthTokenOutcome> RequestAsync(OAuthClientSettings settings, OAuthSecrets secrets, IExternalBrowser browser, CancellationToken cancellationToken);
}
