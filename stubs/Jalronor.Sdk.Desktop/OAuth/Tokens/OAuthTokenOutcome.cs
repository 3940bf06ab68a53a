// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.OAuth.Tokens), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.OAuth.Tokens;

/// <summary>A token, or why none came.</summary>
public sealed record OAuthTokenOutcome
{
    public OAuthToken? Token { get; private init; }

    public OAuthTokenFailure? Failure { get; private init; }

    public static OAuthTokenOutcome Issued(OAuthToken token)
    {
        ArgumentNullException.ThrowIfNull(token);
        return new() { Token = token };
    }

    public static OAuthTokenOutcome Failed(OAuthTokenFailure failure)
    {
        ArgumentNullException.ThrowIfNull(failure);
        return new() { Failure = failure };
    }
}
