using SylaZa.Contracts.Requests;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Sending;

namespace SylaZa.Application.Requests;

/// <summary>Works out what the authentication method of a request means for where it is sent.</summary>
public static class RequestAuths
{
    /// <summary>Whether a user name meets the rules of one.</summary>
    public static bool IsValidUser(string user) => RequestAuth.IsValidUser(user);

    /// <summary>Whether <paramref name="headers"/> already set the Authorization the method would.</summary>
    public static bool AreOverriddenBy(IReadOnlyList<RequestRow> headers)
    {
        ArgumentNullException.ThrowIfNull(headers);
        // Disabled headers never count. Any enabled header whose name is an Authorization header
        // overrides the method.
        return headers.Any(header => header.Enabled && Authorization.IsAuthorization(header.Name));
    }

    /// <summary>Whether a name could be the name of an API key.</summary>
    public static bool IsValidKeyName(string name, ApiKeyLocation location)
        => RequestAuth.IsValidKeyName(name, AuthTranslation.ToDomain(location));

    /// <summary>Whether a header is the one the authentication method puts the key on.</summary>
    public static bool IsTheHeaderOfTheKey(AuthDraft auth, string name)
    {
        ArgumentNullException.ThrowIfNull(auth);
        ArgumentNullException.ThrowIfNull(name);
        // An API key with an empty name never matches. HTTP header names are compared without
        // regard to case.
        return auth is { Type: AuthType.ApiKey, KeyLocation: ApiKeyLocation.Header, KeyName.Length: > 0 } &&
               string.Equals(auth.KeyName, name, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The headers an authentication method sends with its own hand.</summary>
    public static IReadOnlyList<string> HeadersSentBy(AuthDraft auth)
    {
        ArgumentNullException.ThrowIfNull(auth);
        // An API key held anywhere but a header, or with an empty name, falls to the last arm and
        // sends nothing.
        return auth switch
        {
            { Type: AuthType.ApiKey, KeyLocation: ApiKeyLocation.Header, KeyName.Length: > 0 } => [auth.KeyName],
            { Type: AuthType.Basic or AuthType.Bearer or AuthType.Digest or AuthType.OAuth2 or AuthType.Ntlm } => ["Authorization"],
            { Type: AuthType.AwsSignature } => [.. Only(AwsSigV4Signer.WorkedOutHeaders, "Authorization")],
            _ => Array.Empty<string>(),
        };
    }

    /// <summary>
    /// Yields first, then every header in order; headers [A, B] give [Authorization, A, B].
    /// </summary>
    private static IEnumerable<string> Only(IReadOnlyList<string> headers, string first)
    {
        yield return first;
        foreach (var header in headers)
        {
            yield return header;
        }
    }
}
