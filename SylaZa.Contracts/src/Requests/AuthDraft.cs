/*
 * Holds a request's auth settings as one flat immutable record with fields for every scheme, and
 * Type decides which of them carry meaning. Chosen projects a draft down to the picked scheme's
 * fields, leaving the rest at their defaults. Equals and GetHashCode both work on that projection,
 * so values typed under an unpicked scheme never make two drafts differ. Secret gathers the picked
 * scheme's secret, and SecretUnread pairs it with SecretUnreadOf to flag an empty secret that was
 * not kept. AwsSettings builds the settings the chosen AWS source reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Jalronor.Sdk.Desktop.Credentials;
using Jalronor.Sdk.Desktop.OAuth.Settings;

namespace SylaZa.Contracts.Requests;

/// <summary>The chosen auth scheme and its inputs</summary>
/// <remarks>
/// The scheme names which of these fields carry meaning; the rest keep their defaults.
/// </remarks>
public sealed record AuthDraft
{
    /// <summary>The prefix an OAuth 2 token is sent with by default</summary>
    public const string DefaultOAuthPrefix = "Bearer";

    /// <summary>
    /// Shared default for OAuth, so a draft that never sets a client carries this one instance,
    /// with an empty ClientId.
    /// </summary>
    private static readonly OAuthClientSettings NoClient = new() { ClientId = string.Empty };

    /// <summary>
    /// Shared empty dictionary swapped into OAuth settings before record equality and hashing, so
    /// those compare everything but the extra parameters, which are then checked by content.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> NoParameters =
        new Dictionary<string, string>();

    /// <summary>The blank draft, <see cref="AuthType.None"/> with nothing typed</summary>
    public static AuthDraft None { get; } = new();

    /// <summary>The blank draft that defers to the parent rather than naming a scheme of its own</summary>
    public static AuthDraft Inherit { get; } = new() { Type = AuthType.Inherit };

    /// <summary>
    /// Selects which fields Secret, Chosen and equality look at; Inherit projects to the shared
    /// Inherit draft, and any type without its own case in Chosen projects to None.
    /// </summary>
    public AuthType Type { get; init; }

    /// <summary>
    /// String fields default to empty rather than null, so the Length checks in Secret and
    /// SecretUnread and the ordinal comparisons start from a non-null value.
    /// </summary>
    public string Token { get; init; } = string.Empty;

    public string User { get; init; } = string.Empty;

    public string Password { get; init; } = string.Empty;

    public string Domain { get; init; } = string.Empty;

    public string KeyName { get; init; } = string.Empty;

    public ApiKeyLocation KeyLocation { get; init; }

    public string KeyValue { get; init; } = string.Empty;

    /// <summary>
    /// Decides which AWS fields Chosen keeps: the profile only for Profile; the key id, secret key
    /// and session token only for AccessKey; region, service and the body flag for every source.
    /// </summary>
    public AwsCredentialSource AwsSource { get; init; }

    public string AwsProfile { get; init; } = string.Empty;

    public string AwsAccessKeyId { get; init; } = string.Empty;

    public string AwsSecretKey { get; init; } = string.Empty;

    public string AwsSessionToken { get; init; } = string.Empty;

    public string AwsRegion { get; init; } = string.Empty;

    public string AwsService { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to true, and Chosen leaves it true for every non-AWS scheme, so those drafts all
    /// agree on it when compared.
    /// </summary>
    public bool AwsSignBody { get; init; } = true;

    /// <summary>The OAuth 2 client, token flow and PKCE all keyed by <see cref="AuthType.OAuth2"/></summary>
    public OAuthClientSettings OAuth { get; init; } = NoClient;

    public string OAuthClientSecret { get; init; } = string.Empty;

    public string OAuthPassword { get; init; } = string.Empty;

    /// <summary>
    /// Outside OAuth2, Chosen resets this to the default prefix, so a prefix typed under another
    /// scheme does not affect equality.
    /// </summary>
    public string OAuthPrefix { get; init; } = DefaultOAuthPrefix;

    /// <summary>The credential-resolution settings the chosen AWS source reads</summary>
    /// <remarks>
    /// The profile and the access key id are only set for the sources that read them, and an
    /// empty region is left unset.
    /// </remarks>
    [JsonIgnore]
    public AwsCredentialSettings AwsSettings => new()
    {
        Source = AwsSource,
        Profile = AwsSource == AwsCredentialSource.Profile ? AwsProfile : null,
        AccessKeyId = AwsSource == AwsCredentialSource.AccessKey ? AwsAccessKeyId : null,
        Region = AwsRegion.Length > 0 ? AwsRegion : null,
    };

    /// <summary>Which scheme <see cref="Secret"/> was read out of, null when it names no scheme</summary>
    public AuthType? SecretUnreadOf { get; init; }

    /// <summary>
    /// The scheme's one secret, the Bearer token, the API key, the password the other
    /// schemes bind, the AWS secret key, and the OAuth 2 client secret
    /// </summary>
    [JsonIgnore]
    public string Secret => Type switch
    {
        AuthType.Bearer => Token,
        AuthType.Basic or AuthType.Digest or AuthType.Ntlm => Password,
        AuthType.ApiKey => KeyValue,
        AuthType.AwsSignature => AwsSignatureSecrets.Write(AwsSecretKey, AwsSessionToken),
        AuthType.OAuth2 => OAuth2Secrets.Write(OAuthClientSecret, OAuthPassword),
        _ => string.Empty,
    };

    /// <summary>True when the secret's scheme is the one currently picked, but the secret was not kept</summary>
    [JsonIgnore]
    public bool SecretUnread => Type != AuthType.None && SecretUnreadOf == Type && Secret.Length == 0;

    /// <summary>The scheme's fields with every other scheme's cleared, the shape that crosses the wire</summary>
    [JsonIgnore]
    public AuthDraft Chosen => Type switch
    {
        AuthType.Bearer => new AuthDraft
        {
            Type = Type,
            Token = Token,
            SecretUnreadOf = SecretUnread ? Type : null,
        },
        AuthType.Basic or AuthType.Digest => new AuthDraft
        {
            Type = Type,
            User = User,
            Password = Password,
            SecretUnreadOf = SecretUnread ? Type : null,
        },
        AuthType.Ntlm => new AuthDraft
        {
            Type = Type,
            User = User,
            Password = Password,
            Domain = Domain,
            SecretUnreadOf = SecretUnread ? Type : null,
        },
        AuthType.ApiKey => new AuthDraft
        {
            Type = Type,
            KeyName = KeyName,
            KeyLocation = KeyLocation,
            KeyValue = KeyValue,
            SecretUnreadOf = SecretUnread ? Type : null,
        },
        AuthType.AwsSignature => new AuthDraft
        {
            Type = Type,
            AwsSource = AwsSource,
            AwsProfile = AwsSource == AwsCredentialSource.Profile ? AwsProfile : string.Empty,
            AwsAccessKeyId = AwsSource == AwsCredentialSource.AccessKey ? AwsAccessKeyId : string.Empty,
            AwsSecretKey = AwsSource == AwsCredentialSource.AccessKey ? AwsSecretKey : string.Empty,
            AwsSessionToken = AwsSource == AwsCredentialSource.AccessKey ? AwsSessionToken : string.Empty,
            AwsRegion = AwsRegion,
            AwsService = AwsService,
            AwsSignBody = AwsSignBody,
            SecretUnreadOf = SecretUnread ? Type : null,
        },
        AuthType.OAuth2 => new AuthDraft
        {
            Type = Type,
            OAuth = OAuth,
            OAuthClientSecret = OAuthClientSecret,
            OAuthPassword = OAuthPassword,
            OAuthPrefix = OAuthPrefix,
            SecretUnreadOf = SecretUnread ? Type : null,
        },
        AuthType.Inherit => Inherit,
        _ => None,
    };

    /// <summary>
    /// Replaces the record's generated member-by-member equality with a comparison of the two
    /// Chosen projections.
    /// </summary>
    public bool Equals(AuthDraft? other)
    {
        if (other is null)
        {
            // A null other is never equal, even to None.
            return false;
        }

        // Chosen keeps only the picked scheme's fields and copies SecretUnreadOf only when
        // SecretUnread holds. For example, two Bearer drafts with the same Token but different
        // User values project to identical drafts and compare equal. A Bearer draft whose
        // SecretUnreadOf is ApiKey projects with a null SecretUnreadOf, so that stale marker is
        // dropped.
        var mine = Chosen;
        var theirs = other.Chosen;
        // All strings compare ordinally, so letter case and culture always count, and the OAuth
        // client goes through SameClient instead of plain record equality.
        return mine.Type == theirs.Type
            && string.Equals(mine.Token, theirs.Token, StringComparison.Ordinal)
            && string.Equals(mine.User, theirs.User, StringComparison.Ordinal)
            && string.Equals(mine.Password, theirs.Password, StringComparison.Ordinal)
            && string.Equals(mine.Domain, theirs.Domain, StringComparison.Ordinal)
            && string.Equals(mine.KeyName, theirs.KeyName, StringComparison.Ordinal)
            && mine.KeyLocation == theirs.KeyLocation
            && string.Equals(mine.KeyValue, theirs.KeyValue, StringComparison.Ordinal)
            && mine.AwsSource == theirs.AwsSource
            && string.Equals(mine.AwsProfile, theirs.AwsProfile, StringComparison.Ordinal)
            && string.Equals(mine.AwsAccessKeyId, theirs.AwsAccessKeyId, StringComparison.Ordinal)
            && string.Equals(mine.AwsSecretKey, theirs.AwsSecretKey, StringComparison.Ordinal)
            && string.Equals(mine.AwsSessionToken, theirs.AwsSessionToken, StringComparison.Ordinal)
            && string.Equals(mine.AwsRegion, theirs.AwsRegion, StringComparison.Ordinal)
            && string.Equals(mine.AwsService, theirs.AwsService, StringComparison.Ordinal)
            && mine.AwsSignBody == theirs.AwsSignBody
            && SameClient(mine.OAuth, theirs.OAuth)
            && string.Equals(mine.OAuthClientSecret, theirs.OAuthClientSecret, StringComparison.Ordinal)
            && string.Equals(mine.OAuthPassword, theirs.OAuthPassword, StringComparison.Ordinal)
            && string.Equals(mine.OAuthPrefix, theirs.OAuthPrefix, StringComparison.Ordinal)
            && mine.SecretUnreadOf == theirs.SecretUnreadOf;
    }

    /// <summary>
    /// Mirrors Equals field for field on the same projection, so drafts that compare equal also
    /// hash equal.
    /// </summary>
    public override int GetHashCode()
    {
        var chosen = Chosen;
        var hash = new HashCode();
        hash.Add(chosen.Type);
        hash.Add(chosen.Token, StringComparer.Ordinal);
        hash.Add(chosen.User, StringComparer.Ordinal);
        hash.Add(chosen.Password, StringComparer.Ordinal);
        hash.Add(chosen.Domain, StringComparer.Ordinal);
        hash.Add(chosen.KeyName, StringComparer.Ordinal);
        hash.Add(chosen.KeyLocation);
        hash.Add(chosen.KeyValue, StringComparer.Ordinal);
        hash.Add(chosen.AwsSource);
        hash.Add(chosen.AwsProfile, StringComparer.Ordinal);
        hash.Add(chosen.AwsAccessKeyId, StringComparer.Ordinal);
        hash.Add(chosen.AwsSecretKey, StringComparer.Ordinal);
        hash.Add(chosen.AwsSessionToken, StringComparer.Ordinal);
        hash.Add(chosen.AwsRegion, StringComparer.Ordinal);
        hash.Add(chosen.AwsService, StringComparer.Ordinal);
        hash.Add(chosen.AwsSignBody);
        // Hashes the client with the shared empty dictionary in place of its own, so the record's
        // hash does not depend on which dictionary instance each draft holds.
        hash.Add(chosen.OAuth with { ExtraParameters = NoParameters });
        // Only the parameter count feeds the hash, which keeps it independent of entry order.
        // Drafts whose parameters differ only in values collide but are still told apart by
        // SameClient.
        hash.Add(chosen.OAuth.ExtraParameters.Count);
        hash.Add(chosen.OAuthClientSecret, StringComparer.Ordinal);
        hash.Add(chosen.OAuthPassword, StringComparer.Ordinal);
        hash.Add(chosen.OAuthPrefix, StringComparer.Ordinal);
        hash.Add(chosen.SecretUnreadOf);
        return hash.ToHashCode();
    }

    /// <summary>
    /// Compares two clients in three steps. First it compares every setting except the extra
    /// parameters, via record equality with both sides carrying the same empty dictionary. Then it
    /// checks that the counts match. Finally it looks up each of mine's keys in theirs and compares
    /// values ordinally. For example, {a=1,b=2} matches {b=2,a=1}, but not {a=1,b=3}. Keys are
    /// looked up with theirs' dictionary comparer.
    /// </summary>
    private static bool SameClient(OAuthClientSettings mine, OAuthClientSettings theirs) =>
        mine with { ExtraParameters = NoParameters } == theirs with { ExtraParameters = NoParameters }
            && mine.ExtraParameters.Count == theirs.ExtraParameters.Count
            && mine.ExtraParameters.All(parameter =>
                theirs.ExtraParameters.TryGetValue(parameter.Key, out var value)
                    && string.Equals(value, parameter.Value, StringComparison.Ordinal));
}
