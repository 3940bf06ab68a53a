// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.OAuth.Tokens), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.OAuth.Tokens;

/// <summary>The tokens an identity provider issued, and until when the access token is good.</summary>
public sealed record OAuthToken
{
    public required string AccessToken { get; init; }

    /// <summary>The token that renews the access token; null when none was issued.</summary>
    public string? RefreshToken { get; init; }

    public string? IdentityToken { get; init; }

    /// <summary>When the access token stops being good; null when the provider did not say.</summary>
    public DateTimeOffset? ExpiresAt { get; init; }

    /// <summary>The claims of <see cref="IdentityToken"/>.</summary>
    public IReadOnlyList<OAuthClaim> Claims { get; init; } = [];

    /// <summary>Whether the access token is still good <paramref name="margin"/> after <paramref name="now"/>.</summary>
    public bool IsGoodAt(DateTimeOffset now, TimeSpan margin) => ExpiresAt is not { } expires || now + margin < expires;
}
