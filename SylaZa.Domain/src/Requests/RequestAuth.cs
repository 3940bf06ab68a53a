using System.Linq;
using Jalronor.Sdk.Desktop.Credentials;
using Jalronor.Sdk.Desktop.OAuth.Settings;

namespace SylaZa.Domain.Requests;

/// <summary>How a request proves its identity on the wire, and which fields that proof needs.</summary>
public sealed record RequestAuth
{
    /// <summary>
    /// The OAuth property defaults to this shared instance rather than null, so Equals and
    /// GetHashCode can read OAuth and its ExtraParameters on every kind without a null check.
    /// </summary>
    private static readonly OAuthClientSettings NoClient = new() { ClientId = string.Empty };

    /// <summary>
    /// This shared empty dictionary replaces ExtraParameters on both sides before the record
    /// comparison. Without it, two settings holding equal parameters in different dictionary
    /// instances could compare unequal.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> NoParameters = new Dictionary<string, string>();

    /// <summary>
    /// Instances come only from the static members, so each kind sets exactly its own fields and
    /// leaves every other field at its default.
    /// </summary>
    private RequestAuth() { }

    /// <summary>No authentication.</summary>
    public static RequestAuth None { get; } = new() { Kind = RequestAuthKind.None };

    /// <summary>Authentication inherited rather than set on the request itself.</summary>
    public static RequestAuth Inherit { get; } = new() { Kind = RequestAuthKind.Inherit };

    /// <summary>A bearer token.</summary>
    public static RequestAuth Bearer(bool secretKept) => new() { Kind = RequestAuthKind.Bearer, SecretKept = secretKept };

    /// <summary>A user and a password joined on the wire.</summary>
    public static RequestAuth Basic(string user, bool secretKept)
    {
        ArgumentNullException.ThrowIfNull(user);
        // The user is stored as given. IsValidUser is a separate check, so a name such as "a:b"
        // still constructs.
        return new() { Kind = RequestAuthKind.Basic, User = user, SecretKept = secretKept };
    }

    /// <summary>A header or query parameter carrying the whole credential.</summary>
    public static RequestAuth ApiKey(string name, ApiKeyPlacement placement, bool secretKept)
    {
        ArgumentNullException.ThrowIfNull(name);
        // The name is not checked against IsValidKeyName here, so an unwritable header name still
        // constructs and stays representable.
        return new() { Kind = RequestAuthKind.ApiKey, KeyName = name, KeyPlacement = placement, SecretKept = secretKept };
    }

    /// <summary>A user and a password the server challenges for.</summary>
    public static RequestAuth Digest(string user, bool secretKept)
    {
        ArgumentNullException.ThrowIfNull(user);
        return new() { Kind = RequestAuthKind.Digest, User = user, SecretKept = secretKept };
    }

    /// <summary>A user, a password, and the domain both belong to.</summary>
    public static RequestAuth Ntlm(string user, string domain, bool secretKept)
    {
        ArgumentNullException.ThrowIfNull(user);
        ArgumentNullException.ThrowIfNull(domain);
        return new() { Kind = RequestAuthKind.Ntlm, User = user, Domain = domain, SecretKept = secretKept };
    }

    /// <summary>The AWS signature, taking the settings the SDK already owns whole.</summary>
    public static RequestAuth AwsSignature(AwsCredentialSettings aws, string service, bool signBody, bool secretKept)
    {
        ArgumentNullException.ThrowIfNull(aws);
        ArgumentNullException.ThrowIfNull(service);
        return new() { Kind = RequestAuthKind.AwsSignature, Aws = aws, Service = service, SignBody = signBody, SecretKept = secretKept };
    }

    /// <summary>An OAuth 2.0 token obtained from <paramref name="client"/> and carried in the named header.</summary>
    public static RequestAuth OAuth2(OAuthClientSettings client, string headerPrefix, bool secretKept)
    {
        ArgumentNullException.ThrowIfNull(client);
        ArgumentNullException.ThrowIfNull(headerPrefix);
        return new() { Kind = RequestAuthKind.OAuth2, OAuth = client, HeaderPrefix = headerPrefix, SecretKept = secretKept };
    }

    /// <summary>
    /// Whether <paramref name="name"/> is a name the credential can travel under on <paramref name="placement"/>:
    /// every query parameter name does, while a header name must be writable as a header.
    /// The empty name is valid so a profile still being described stays representable.
    /// </summary>
    public static bool IsValidKeyName(string name, ApiKeyPlacement placement)
    {
        ArgumentNullException.ThrowIfNull(name);
        // Query placement short-circuits before the name is looked at. For a header, "" passes
        // without reaching HeaderName.IsWritable.
        return placement == ApiKeyPlacement.Query || name.Length == 0 || HeaderName.IsWritable(name);
    }

    /// <summary>Basic user names cannot contain `:` because that separates user name and password on the wire.</summary>
    public static bool IsValidUser(string user)
    {
        ArgumentNullException.ThrowIfNull(user);
        // A colon anywhere fails, not only a leading one: "a:b" and ":" are both rejected, while
        // "" passes.
        return !user.Contains(':', System.StringComparison.Ordinal);
    }

    /// <summary>
    /// Fields a kind does not use keep their defaults, and Equals still compares them. Two Bearer
    /// auths therefore differ only by SecretKept.
    /// </summary>
    public RequestAuthKind Kind { get; private init; } = RequestAuthKind.None;

    /// <summary>The account's name. Empty until the writer names one.</summary>
    public string User { get; private init; } = string.Empty;

    /// <summary>The Windows domain the account belongs to. Empty until the writer names one.</summary>
    public string Domain { get; private init; } = string.Empty;

    /// <summary>Whether the secret half of these credentials is kept.</summary>
    public bool SecretKept { get; private init; }

    /// <summary>The header or query parameter the key travels under.</summary>
    public string KeyName { get; private init; } = string.Empty;

    public ApiKeyPlacement KeyPlacement { get; private init; } = ApiKeyPlacement.Header;

    /// <summary>The settings the SDK's signer takes whole, filled from the environment until the writer supplies some.</summary>
    public AwsCredentialSettings Aws { get; private init; } = AwsCredentialSettings.FromEnvironment;

    /// <summary>The AWS service the request is signed for, empty until the writer names one.</summary>
    public string Service { get; private init; } = string.Empty;

    /// <summary>Whether the request's body is part of what the signature proves.</summary>
    public bool SignBody { get; private init; } = true;

    /// <summary>The settings the SDK's authorization-code source takes whole.</summary>
    public OAuthClientSettings OAuth { get; private init; } = NoClient;

    /// <summary>The marker the token goes after on the header, empty when there is none.</summary>
    public string HeaderPrefix { get; private init; } = string.Empty;

    /// <summary>Compares every field by value; the OAuth extra parameters are compared by their contents.</summary>
    public bool Equals(RequestAuth? other)
        => other is not null
           && Kind == other.Kind
           && string.Equals(User, other.User, StringComparison.Ordinal)
           && string.Equals(Domain, other.Domain, StringComparison.Ordinal)
           && SecretKept == other.SecretKept
           && string.Equals(KeyName, other.KeyName, StringComparison.Ordinal)
           && KeyPlacement == other.KeyPlacement
           && Aws == other.Aws
           && string.Equals(Service, other.Service, StringComparison.Ordinal)
           && SignBody == other.SignBody
           && (OAuth with { ExtraParameters = NoParameters }) == (other.OAuth with { ExtraParameters = NoParameters })
           && OAuth.ExtraParameters.Count == other.OAuth.ExtraParameters.Count
           && OAuth.ExtraParameters.All(parameter =>
                  other.OAuth.ExtraParameters.TryGetValue(parameter.Key, out var value)
                  && string.Equals(value, parameter.Value, StringComparison.Ordinal))
           && string.Equals(HeaderPrefix, other.HeaderPrefix, StringComparison.Ordinal);

    /// <summary>
    /// This must agree with Equals. ExtraParameters contribute only their count, because equal
    /// dictionaries can enumerate in different orders and per-entry hashing would then split equal
    /// values.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = default(HashCode);
        hash.Add(Kind);
        hash.Add(User, StringComparer.Ordinal);
        hash.Add(Domain, StringComparer.Ordinal);
        hash.Add(SecretKept);
        hash.Add(KeyName, StringComparer.Ordinal);
        hash.Add(KeyPlacement);
        hash.Add(Aws);
        hash.Add(Service, StringComparer.Ordinal);
        hash.Add(SignBody);
        // The same blanked copy Equals compares, so the rest of the OAuth settings hash the way
        // they compare.
        hash.Add(OAuth with { ExtraParameters = NoParameters });
        hash.Add(OAuth.ExtraParameters.Count);
        hash.Add(HeaderPrefix, StringComparer.Ordinal);
        return hash.ToHashCode();
    }
}
