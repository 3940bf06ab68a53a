// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.OAuth.Settings), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.OAuth.Settings;

/// <summary>The runtime-only secrets of an OAuth 2.0 client; null when not given.</summary>
public sealed record OAuthSecrets
{
    public string? ClientSecret { get; init; }

    public string? Password { get; init; }
}
