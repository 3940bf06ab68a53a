// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.OAuth.Settings), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.OAuth.Settings;

/// <summary>The host name of the loopback redirect: the loopback address 127.0.0.1 or the name localhost.</summary>
public enum OAuthRedirectHost
{
    Loopback,
    Localhost,
}
