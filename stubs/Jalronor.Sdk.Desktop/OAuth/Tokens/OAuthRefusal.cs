// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.OAuth.Tokens), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.OAuth.Tokens;

/// <summary>Why no token came.</summary>
public enum OAuthRefusal
{
    /// <summary>The identity provider answered with an error.</summary>
    Refused,

    /// <summary>The identity provider could not be reached, or gave no answer that could be read.</summary>
    Unreachable,
}
