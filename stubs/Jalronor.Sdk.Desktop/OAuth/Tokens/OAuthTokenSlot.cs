// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.OAuth.Tokens), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.OAuth.Tokens;

/// <summary>Where a client's tokens are kept: its name, and the key of the secret store they are kept under.</summary>
public sealed record OAuthTokenSlot
{
    public required string Name { get; init; }

    public required string SecretKey { get; init; }
}
