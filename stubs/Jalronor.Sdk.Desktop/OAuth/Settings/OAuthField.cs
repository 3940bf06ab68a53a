// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.OAuth.Settings), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.OAuth.Settings;

/// <summary>A setting of an OAuth 2.0 client that can be refused: the ones <see cref="OAuthClientSettings.TryCreate"/> names.</summary>
public enum OAuthField
{
    ClientId,
    Issuer,
    TokenEndpoint,
    AuthorizationEndpoint,
    DeviceAuthorizationEndpoint,
    Username,
    RedirectPort,
    RedirectPath,
}
