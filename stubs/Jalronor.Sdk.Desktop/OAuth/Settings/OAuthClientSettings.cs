// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.OAuth.Settings), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.OAuth.Settings;

/// <summary>An OAuth 2.0 client as a document keeps it: the flow, the endpoints and the redirect.</summary>
public sealed record OAuthClientSettings
{
    public OAuthFlow Flow { get; init; }

    /// <summary>True when the endpoints are read from the issuer's discovery document.</summary>
    public bool UsesDiscovery { get; init; }

    public string? Issuer { get; init; }

    public string? AuthorizationEndpoint { get; init; }

    public string? TokenEndpoint { get; init; }

    public string? DeviceAuthorizationEndpoint { get; init; }

    public string ClientId { get; init; } = string.Empty;

    public string? Scope { get; init; }

    public string? Audience { get; init; }

    public OAuthSecretPlacement SecretPlacement { get; init; }

    public string? Username { get; init; }

    /// <summary>The loopback port to listen on; null picks a free one.</summary>
    public int? RedirectPort { get; init; }

    public OAuthRedirectHost RedirectHost { get; init; }

    public string RedirectPath { get; init; } = "/callback";

    public IReadOnlyDictionary<string, string> ExtraParameters { get; init; } = new Dictionary<string, string>();

    /// <summary>
    /// The settings, trimmed, when they are complete enough for their flow to ask for a token;
    /// otherwise false and the name of the first setting that is missing or not an absolute
    /// http(s) address.
    /// </summary>
    public static bool TryCreate(OAuthClientSettings draft, out OAuthClientSettings? settings, out string? problem)
    {
        ArgumentNullException.ThrowIfNull(draft);
        settings = null;
        var clientId = draft.ClientId.Trim();
        var issuer = Trimmed(draft.Issuer);
        var authorization = Trimmed(draft.AuthorizationEndpoint);
        var token = Trimmed(draft.TokenEndpoint);
        var device = Trimmed(draft.DeviceAuthorizationEndpoint);
        var path = draft.RedirectPath.Trim();

        problem = clientId.Length == 0 ? nameof(ClientId)
            : draft.UsesDiscovery && !IsAddress(issuer) ? nameof(Issuer)
            : !draft.UsesDiscovery && draft.Flow != OAuthFlow.Implicit && !IsAddress(token) ? nameof(TokenEndpoint)
            : !draft.UsesDiscovery && draft.Flow is OAuthFlow.AuthorizationCode or OAuthFlow.Implicit && !IsAddress(authorization) ? nameof(AuthorizationEndpoint)
            : !draft.UsesDiscovery && draft.Flow == OAuthFlow.DeviceCode && !IsAddress(device) ? nameof(DeviceAuthorizationEndpoint)
            : draft.Flow == OAuthFlow.Password && string.IsNullOrWhiteSpace(draft.Username) ? nameof(Username)
            : draft.RedirectPort is < 0 or > 65535 ? nameof(RedirectPort)
            : !path.StartsWith('/') ? nameof(RedirectPath)
            : null;
        if (problem is not null)
        {
            return false;
        }

        settings = draft with
        {
            ClientId = clientId,
            Issuer = issuer,
            AuthorizationEndpoint = authorization,
            TokenEndpoint = token,
            DeviceAuthorizationEndpoint = device,
            Scope = Trimmed(draft.Scope),
            Audience = Trimmed(draft.Audience),
            Username = Trimmed(draft.Username),
            RedirectPath = path,
        };
        return true;
    }

    private static string? Trimmed(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    private static bool IsAddress(string? text) =>
        Uri.TryCreate(text, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
}
