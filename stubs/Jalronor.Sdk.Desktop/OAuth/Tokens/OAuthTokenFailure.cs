// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.OAuth.Tokens), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.OAuth.Tokens;

/// <summary>Why no token came, with the identity provider's own error and description when it gave them.</summary>
public sealed record OAuthTokenFailure
{
    public required OAuthRefusal Refusal { get; init; }

    public string? Error { get; init; }

    public string? Description { get; init; }
}
