/*
 * Converts authentication settings in both directions between the wire draft and the domain
 * record, choosing a domain factory or a draft shape by the auth type. Going to the domain, secret
 * values are left behind and only the secretKept flag travels. Going back, the caller passes the
 * secret as a separate string along with an unread flag, which is recorded in SecretUnreadOf. AWS
 * and OAuth2 secrets arrive as one string that their Read helpers split into two parts. Types with
 * no listed case become None in both directions.
 */
using SylaZa.Contracts.Requests;
using DomainAuthKind = SylaZa.Domain.Requests.RequestAuthKind;
using RequestAuth = SylaZa.Domain.Requests.RequestAuth;
using WireAuthType = SylaZa.Contracts.Requests.AuthType;

namespace SylaZa.Application.Requests;

/// <summary>
/// Maps authentication between the wire draft and the domain record.
/// </summary>
internal static class AuthTranslation
{
    /// <summary>
    /// Only non-secret draft fields are copied; tokens, passwords and key values never reach the
    /// domain record, only secretKept does. Inherit ignores secretKept. An unlisted wire type
    /// yields RequestAuth.None, not an error. For ApiKey, the location goes through the
    /// ApiKeyLocation overload below.
    /// </summary>
    public static RequestAuth ToDomain(AuthDraft draft, bool secretKept)
        => draft.Type switch
        {
            WireAuthType.Bearer => RequestAuth.Bearer(secretKept),
            WireAuthType.Basic => RequestAuth.Basic(draft.User, secretKept),
            WireAuthType.ApiKey => RequestAuth.ApiKey(
                draft.KeyName, ToDomain(draft.KeyLocation), secretKept),
            WireAuthType.Digest => RequestAuth.Digest(draft.User, secretKept),
            WireAuthType.Ntlm => RequestAuth.Ntlm(draft.User, draft.Domain, secretKept),
            WireAuthType.AwsSignature => RequestAuth.AwsSignature(
                draft.AwsSettings, draft.AwsService, draft.AwsSignBody, secretKept),
            WireAuthType.OAuth2 => RequestAuth.OAuth2(draft.OAuth, draft.OAuthPrefix, secretKept),
            WireAuthType.Inherit => RequestAuth.Inherit,
            _ => RequestAuth.None
        };

    /// <summary>
    /// Maps the two enums member for member. Any unlisted value becomes None, the same fallback the
    /// draft overload uses.
    /// </summary>
    public static DomainAuthKind ToDomain(WireAuthType type) => type switch
    {
        WireAuthType.Bearer => DomainAuthKind.Bearer,
        WireAuthType.Basic => DomainAuthKind.Basic,
        WireAuthType.ApiKey => DomainAuthKind.ApiKey,
        WireAuthType.Digest => DomainAuthKind.Digest,
        WireAuthType.Ntlm => DomainAuthKind.Ntlm,
        WireAuthType.AwsSignature => DomainAuthKind.AwsSignature,
        WireAuthType.OAuth2 => DomainAuthKind.OAuth2,
        WireAuthType.Inherit => DomainAuthKind.Inherit,
        _ => DomainAuthKind.None
    };

    /// <summary>
    /// Only Query is matched; every other location, including any added later, becomes Header.
    /// </summary>
    public static Domain.Requests.ApiKeyPlacement ToDomain(ApiKeyLocation location) => location switch
    {
        ApiKeyLocation.Query => Domain.Requests.ApiKeyPlacement.Query,
        _ => Domain.Requests.ApiKeyPlacement.Header
    };

    /// <summary>
    /// The secret goes into the field each kind uses: Token for Bearer, Password for Basic, Digest
    /// and Ntlm, and KeyValue for ApiKey. Inherit and None ignore both secret and unread. For
    /// example, a Basic record with unread true gives Type Basic, User from the record, Password
    /// set to secret (possibly null) and SecretUnreadOf Basic. With unread false, SecretUnreadOf is
    /// null.
    /// </summary>
    public static AuthDraft ToContract(RequestAuth auth, string? secret, bool unread) => auth.Kind switch
    {
        DomainAuthKind.Bearer => new AuthDraft { Type = WireAuthType.Bearer, Token = secret, SecretUnreadOf = unread ? WireAuthType.Bearer : null },
        DomainAuthKind.Basic => new AuthDraft { Type = WireAuthType.Basic, User = auth.User, Password = secret, SecretUnreadOf = unread ? WireAuthType.Basic : null },
        DomainAuthKind.ApiKey => new AuthDraft
        {
            Type = WireAuthType.ApiKey,
            KeyName = auth.KeyName,
            KeyLocation = auth.KeyPlacement == Domain.Requests.ApiKeyPlacement.Query
                ? ApiKeyLocation.Query : ApiKeyLocation.Header,
            KeyValue = secret,
            SecretUnreadOf = unread ? WireAuthType.ApiKey : null
        },
        DomainAuthKind.Digest =>
            new AuthDraft { Type = WireAuthType.Digest, User = auth.User, Password = secret, SecretUnreadOf = unread ? WireAuthType.Digest : null },
        DomainAuthKind.Ntlm =>
            new AuthDraft { Type = WireAuthType.Ntlm, User = auth.User, Domain = auth.Domain, Password = secret, SecretUnreadOf = unread ? WireAuthType.Ntlm : null },
        DomainAuthKind.AwsSignature =>
            Aws(auth, AwsSignatureSecrets.Read(secret), unread),
        DomainAuthKind.OAuth2 =>
            OAuth2(auth, OAuth2Secrets.Read(secret), unread),
        DomainAuthKind.Inherit => AuthDraft.Inherit,
        _ => AuthDraft.None
    };

    /// <summary>
    /// Null profile, access key id and region become empty strings, so the draft never carries null
    /// for them. The secret key and session token come from the pair parsed out of the single
    /// secret string.
    /// </summary>
    private static AuthDraft Aws(RequestAuth auth, (string SecretKey, string SessionToken) secrets, bool unread)
        => new()
        {
            Type = WireAuthType.AwsSignature,
            AwsSource = auth.Aws.Source,
            AwsProfile = auth.Aws.Profile ?? string.Empty,
            AwsAccessKeyId = auth.Aws.AccessKeyId ?? string.Empty,
            AwsSecretKey = secrets.SecretKey,
            AwsSessionToken = secrets.SessionToken,
            AwsRegion = auth.Aws.Region ?? string.Empty,
            AwsService = auth.Service,
            AwsSignBody = auth.SignBody,
            SecretUnreadOf = unread ? WireAuthType.AwsSignature : null
        };

    /// <summary>
    /// The OAuth settings object and the header prefix are passed through as they are. Only the
    /// client secret and password come from the parsed secret pair.
    /// </summary>
    private static AuthDraft OAuth2(RequestAuth auth, (string ClientSecret, string Password) secrets, bool unread)
        => new()
        {
            Type = WireAuthType.OAuth2,
            OAuth = auth.OAuth,
            OAuthClientSecret = secrets.ClientSecret,
            OAuthPassword = secrets.Password,
            OAuthPrefix = auth.HeaderPrefix,
            SecretUnreadOf = unread ? WireAuthType.OAuth2 : null
        };
}
