// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.OAuth.Tokens), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.OAuth.Tokens;

/// <summary>One claim of an identity token: a string claim's text, any other claim's raw JSON.</summary>
public sealed record OAuthClaim
{
    public required string Name { get; init; }

    public string? Value { get; init; }
}
