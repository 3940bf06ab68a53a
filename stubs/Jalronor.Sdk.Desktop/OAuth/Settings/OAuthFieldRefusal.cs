// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.OAuth.Settings), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.OAuth.Settings;

/// <summary>One refused setting of an OAuth 2.0 client.</summary>
public sealed record OAuthFieldRefusal
{
    public required OAuthField Field { get; init; }
}
