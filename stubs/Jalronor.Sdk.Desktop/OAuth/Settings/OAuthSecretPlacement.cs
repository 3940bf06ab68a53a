// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.OAuth.Settings), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.OAuth.Settings;

/// <summary>Where the client's id and secret go on a token request: the form body or a Basic authorization header.</summary>
public enum OAuthSecretPlacement
{
    Body,
    Header,
}
