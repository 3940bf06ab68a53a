using SylaZa.Contracts.Requests;
using Microsoft.OpenApi;
using Jalronor.Sdk.Desktop.OAuth.Settings;

namespace SylaZa.Infrastructure.Transfer;

/// <summary>
/// The authentication a collection carries under OpenAPI, translated to the concept of
/// Renromex: what the collection imposes on a request that chooses nothing, and what the
/// request that runs an operation says.
/// </summary>
internal static class OpenApiAuthReader
{
    /// <summary>
    /// The collection's own requirement: its security member, or nothing at all when
    /// the collection imposes none. A specification may also name requirements inside
    /// its components without applying them; what is not in <c>security</c> is not ours.
    /// </summary>
    public static AuthDraft OfTheCollection(OpenApiDocument document)
        => First(document.Security) is { } first ? Read(first.Key, first.Value) : AuthDraft.None;

    /// <summary>
    /// <para>
    /// The requirement of one operation. An operation without a security member inherits
    /// the collection's; one whose security member is empty imposes nothing.
    /// </para>
    /// <para>
    /// An operation that repeats the document's requirement exactly keeps inheriting: it
    /// is what the document already said, and saying it again would be a snapshot of
    /// something that may change. One that states a different requirement states it.
    /// </para>
    /// </summary>
    public static AuthDraft OfTheOperation(OpenApiOperation operation, OpenApiDocument document)
    {
        IList<OpenApiSecurityRequirement>? security = operation.Security;

        if (security is null) return AuthDraft.Inherit;

        // An empty list, or a first requirement with no schemes, means the operation opts out of
        // the collection's authentication.
        if (First(security) is not { } first) return AuthDraft.None;

        // Inheritance needs the same scheme id and the same scopes in the same order; a reordered
        // scope list counts as different and is read.
        if (First(document.Security) is { } inherited
            && string.Equals(inherited.Key.Reference.Id, first.Key.Reference.Id, StringComparison.Ordinal)
            && inherited.Value.SequenceEqual(first.Value, StringComparer.Ordinal))
            return AuthDraft.Inherit;

        return Read(first.Key, first.Value);
    }

    /// <summary>
    /// The first alternative of a list of them. OpenAPI lists alternatives, and Renromex
    /// carries one: the first scheme of the first requirement.
    /// </summary>
    private static KeyValuePair<OpenApiSecuritySchemeReference, List<string>>? First(IList<OpenApiSecurityRequirement>? security)
    {
        OpenApiSecurityRequirement? requirement = security?.FirstOrDefault();

        // A requirement with zero entries, as "{}", gives nothing, which callers read as no
        // authentication.
        return requirement is { Count: > 0 } ? requirement.First() : null;
    }

    /// <summary>
    /// One scheme. HTTP bearer, basic and digest, API keys and OAuth2 are carried; OAuth2
    /// keeps the first flow it declares. Anything else carries none.
    /// </summary>
    private static AuthDraft Read(OpenApiSecuritySchemeReference reference, IReadOnlyList<string> scopes)
    {
        // An unresolved reference has no target and carries no authentication.
        IOpenApiSecurityScheme? scheme = reference.Target;

        if (scheme is null) return AuthDraft.None;

        switch (scheme.Type)
        {
            case SecuritySchemeType.Http:
                // The scheme name is compared case-insensitively, so "Bearer" and "BEARER" both
                // give bearer.
                return scheme.Scheme?.ToLowerInvariant() switch
                {
                    "bearer" => new AuthDraft { Type = AuthType.Bearer },
                    "basic" => new AuthDraft { Type = AuthType.Basic },
                    "digest" => new AuthDraft { Type = AuthType.Digest },
                    _ => AuthDraft.None,
                };

            case SecuritySchemeType.ApiKey:
                return new AuthDraft
                {
                    Type = AuthType.ApiKey,
                    KeyName = scheme.Name ?? string.Empty,
                    KeyLocation = scheme.In == ParameterLocation.Query ? ApiKeyLocation.Query : ApiKeyLocation.Header,
                };

            case SecuritySchemeType.OAuth2:
                return OAuth2(scheme.Flows, scopes);

            default: // OpenID Connect and any other scheme have nothing to map onto.
                return AuthDraft.None;
        }
    }

    private static AuthDraft OAuth2(OpenApiOAuthFlows? flows, IReadOnlyList<string> scopes)
    {
        (OAuthFlow Kind, OpenApiOAuthFlow? Flow) chosen = flows switch
        {
            { AuthorizationCode: { } found }   => (OAuthFlow.AuthorizationCode, found),
            { ClientCredentials: { } found }   => (OAuthFlow.ClientCredentials, found),
            { Implicit: { } found }            => (OAuthFlow.Implicit, found),
            { Password: { } found }            => (OAuthFlow.Password, found),
            _                                  => (OAuthFlow.AuthorizationCode, null),
        };

        OAuthFlow kind = chosen.Kind;
        OpenApiOAuthFlow? flow = chosen.Flow;

        return new AuthDraft
        {
            Type = AuthType.OAuth2,
            OAuth = new OAuthClientSettings
            {
                Flow = kind,
                AuthorizationEndpoint = flow?.AuthorizationUrl?.OriginalString,
                TokenEndpoint = flow?.TokenUrl?.OriginalString,
                ClientId = string.Empty,
                Scope = scopes.Count > 0 ? string.Join(' ', scopes) : null,
            },
        };
    }
}
