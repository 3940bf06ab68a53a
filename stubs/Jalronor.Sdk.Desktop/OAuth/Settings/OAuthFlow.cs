// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.OAuth.Settings), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.OAuth.Settings;

/// <summary>The OAuth 2.0 grant a client uses to get its token.</summary>
public enum OAuthFlow
{
    AuthorizationCode,
    ClientCredentials,
    Implicit,
    Password,
    DeviceCode,
}
