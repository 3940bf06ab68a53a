using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Desktop.Credentials;
using Jalronor.Sdk.Desktop.OAuth.Settings;

using System.Globalization;
using System.Text.Json;

namespace SylaZa.Infrastructure.Transfer;

/// <summary>
/// Reads a Postman auth block into an <see cref="AuthDraft"/>.
/// </summary>
/// <remarks>
/// <para>
/// Each auth scheme carries its settings as a list of key/value pairs (or, for OAuth 2.0, a nested
/// <c>oauth2</c> object). The common schemes map onto their draft; <c>awsv4</c> and
/// <c>oauth2</c> carry renromex additional settings under a sibling <c>x-renromex</c> block,
/// because Postman stores those schemes as plain key/value lists.
/// </para>
/// <para>Unknown schemes clear <c>known</c>.</para>
/// </remarks>
internal static class PostmanAuthReader
{
    /// <summary>Maps a Postman auth block onto an <see cref="AuthDraft"/>.</summary>
    public static AuthDraft Read(JsonElement auth, JsonElement? renromex, out bool known)
    {
        // Starts true and is cleared only by the default case, so every listed scheme, including
        // noauth, counts as known.
        known = true;
        // A block with no type is read as noauth rather than as an unknown scheme.
        var type = PostmanJson.Text(auth, "type") ?? "noauth";
        // The settings are looked up under a property named after the type itself, e.g. "bearer"
        // for a bearer block.
        var values = Attributes(auth, type);

        // A missing key reads as an empty string, so each draft field below is never null even
        // when Postman omits the setting.
        string Value(string key) => values.GetValueOrDefault(key, string.Empty);

        switch (type)
        {
            case "noauth":
                return AuthDraft.None;
            case "bearer":
                return new AuthDraft { Type = AuthType.Bearer, Token = Value("token") };
            case "basic":
                return new AuthDraft { Type = AuthType.Basic, User = Value("username"), Password = Value("password") };
            case "digest":
                return new AuthDraft { Type = AuthType.Digest, User = Value("username"), Password = Value("password") };
            case "ntlm":
                return new AuthDraft
                {
                    Type = AuthType.Ntlm,
                    User = Value("username"),
                    Password = Value("password"),
                    Domain = Value("domain"),
                };
            case "apikey":
                return new AuthDraft
                {
                    Type = AuthType.ApiKey,
                    KeyName = Value("key"),
                    KeyValue = Value("value"),
                    KeyLocation = Value("in") == "query" ? ApiKeyLocation.Query : ApiKeyLocation.Header,
                };
            case "awsv4":
                // The x-renromex block is optional; without it, or without its "aws" member, Aws falls
                // back to its own defaults.
                return Aws(Value, renromex is { } forAws ? PostmanJson.Property(forAws, "aws") : null);
            case "oauth2":
                return OAuth2(Value, renromex is { } forOAuth ? PostmanJson.Property(forOAuth, "oauth2") : null);
            default:
                known = false;
                return AuthDraft.None;
        }
    }

    /// <summary>Reads an <c>awsv4</c> block, with <c>x-renromex</c>'s credential source and signing options.</summary>
    private static AuthDraft Aws(Func<string, string> value, JsonElement? extras)
    {
        var draft = new AuthDraft
        {
            Type = AuthType.AwsSignature,
            // A block with no x-renromex source meant the shared chain; forcing ExplicitKeys here would
            // change what the request does on the next run.
            AwsSource = extras is { } e
                ? PostmanJson.Named<AwsCredentialSource>(e, "source") ?? AwsCredentialSource.DefaultChain
                : AwsCredentialSource.DefaultChain,
            AwsProfile = extras is { } p ? PostmanJson.Text(p, "profile") ?? string.Empty : string.Empty,
        };

        return draft with
        {
            AwsAccessKeyId = value("accessKey"),
            AwsSecretKey = value("secretKey"),
            AwsSessionToken = value("sessionToken"),
            AwsRegion = value("region"),
            AwsService = value("service"),
            // Body signing stays on unless x-renromex holds a literal false; a missing block, a missing
            // property, a string "false" or any other value all keep it on.
            AwsSignBody = extras is not { } sb || PostmanJson.Property(sb, "signBody") is not { ValueKind: JsonValueKind.False },
        };
    }

    /// <summary>
    /// Reads an <c>oauth2</c> block into an <see cref="OAuthClientSettings"/>.
    /// </summary>
    private static AuthDraft OAuth2(Func<string, string> value, JsonElement? extras)
    {
        // An x-renromex flow wins over Postman's grant_type, which FlowOf reads only when no named
        // flow is found.
        var flow = extras is { } f ? PostmanJson.Named<OAuthFlow>(f, "flow") : null;

        // Ordinal keys keep extra parameters that differ only by case as separate entries.
        var extra = new Dictionary<string, string>(StringComparer.Ordinal);
        if (extras is { } extras2 && PostmanJson.Property(extras2, "extraParameters") is { ValueKind: JsonValueKind.Object } ep)
        {
            foreach (var p in ep.EnumerateObject())
            {
                // A non-text value that TextOf cannot render is kept as an empty string rather
                // than dropped.
                extra[p.Name] = PostmanJson.TextOf(p.Value) ?? string.Empty;
            }
        }

        var draft = new AuthDraft
        {
            Type = AuthType.OAuth2,
            OAuth = new OAuthClientSettings
            {
                Flow = flow ?? FlowOf(value("grant_type")),
                UsesDiscovery = extras is { } e2 && PostmanJson.IsTrue(e2, "usesDiscovery"),
                Issuer = Optional(extras is { } issuerSrc ? PostmanJson.Text(issuerSrc, "issuer") : null),
                AuthorizationEndpoint = Optional(value("authUrl")),
                TokenEndpoint = Optional(value("accessTokenUrl")),
                DeviceAuthorizationEndpoint = Optional(extras is { } dev ? PostmanJson.Text(dev, "deviceAuthorizationEndpoint") : null),
                ClientId = value("clientId"),
                Scope = Optional(value("scope")),
                Audience = Optional(extras is { } aud ? PostmanJson.Text(aud, "audience") : null),
                SecretPlacement = value("client_authentication") == "header"
                    ? OAuthSecretPlacement.Header
                    : OAuthSecretPlacement.Body,
                Username = Optional(value("username")),
                RedirectPort = extras is { } portExtras && PostmanJson.Text(portExtras, "redirectPort") is { } portText
                    && int.TryParse(portText, NumberStyles.None, CultureInfo.InvariantCulture, out var p2)
                        ? p2 : null,
                RedirectHost = extras is { } hostExtras
                    ? PostmanJson.Named<OAuthRedirectHost>(hostExtras, "redirectHost") ?? OAuthRedirectHost.Localhost
                    : OAuthRedirectHost.Localhost,
                RedirectPath = extras is { } pathExtras && PostmanJson.Text(pathExtras, "redirectPath") is { Length: > 0 } redirectPath
                    ? redirectPath : "/callback",
                ExtraParameters = extra,
            },
            OAuthClientSecret = value("clientSecret"),
            OAuthPassword = value("password"),
            OAuthPrefix = value("headerPrefix") is { Length: > 0 } prefix ? prefix : "Bearer",
        };

        return draft;
    }

    /// <summary>
    /// Any unrecognised or empty grant type, including Postman's authorization_code, maps to the
    /// authorization-code flow.
    /// </summary>
    private static OAuthFlow FlowOf(string grant) => grant switch
    {
        "client_credentials" => OAuthFlow.ClientCredentials,
        "password_credentials" => OAuthFlow.Password,
        "implicit" => OAuthFlow.Implicit,
        _ => OAuthFlow.AuthorizationCode,
    };

    /// <summary>
    /// Turns the empty strings that Value returns for missing keys into null for optional settings.
    /// </summary>
    private static string? Optional(string? text) => string.IsNullOrEmpty(text) ? null : text;

    /// <summary>
    /// Flattens Postman's auth settings into one key/value dictionary.
    /// </summary>
    private static Dictionary<string, string> Attributes(JsonElement auth, string type)
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        // A type with no matching settings property yields an empty map, and every Value lookup
        // then returns an empty string.
        if (PostmanJson.Property(auth, type) is not { } settings)
        {
            return result;
        }

        switch (settings.ValueKind)
        {
            case JsonValueKind.Object:
                foreach (var property in settings.EnumerateObject())
                {
                    // TryAdd keeps the first occurrence of a repeated key and ignores later ones.
                    result.TryAdd(property.Name, PostmanJson.TextOf(property.Value) ?? string.Empty);
                }

                break;
            case JsonValueKind.Array:
                foreach (var entry in settings.EnumerateArray())
                {
                    var key = PostmanJson.Text(entry, "key");
                    // Array entries without a key are skipped; a missing value still records the
                    // key with an empty string.
                    if (key is not null)
                    {
                        result.TryAdd(key, PostmanJson.Text(entry, "value") ?? string.Empty);
                    }
                }

                break;
        }

        return result;
    }
}
