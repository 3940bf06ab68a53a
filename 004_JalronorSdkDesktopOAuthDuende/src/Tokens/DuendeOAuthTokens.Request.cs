namespace Jalronor.Sdk.Desktop.OAuth.Duende.Tokens;

using Jalronor.Sdk.Desktop.Network;
using Jalronor.Sdk.Desktop.OAuth.Settings;
using Jalronor.Sdk.Desktop.OAuth.Tokens;

internal sealed partial class DuendeOAuthTokens
{
    // Placeholder while the flows are written.
    public Task<OAuthTokenOutcome> RequestAsync(OAuthClientSettings settings, OAuthSecrets secrets, IExternalBrowser browser, CancellationToken cancellationToken) =>
        throw new NotImplementedException();
}
