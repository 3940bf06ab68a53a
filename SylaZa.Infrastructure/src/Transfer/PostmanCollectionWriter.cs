using SylaZa.Application.Transfer;
using SylaZa.Contracts.Requests;
using System.Text.Json;

namespace SylaZa.Infrastructure.Transfer;

/// <summary>
/// Writes Postman Collection v2.1 as the Postman app (and every tool that speaks it)
/// expects: <c>info</c>, the folders and requests under <c>item</c>, the request
/// under <c>request</c>, and the scripts under <c>event</c>. Everything renromex has
/// that Postman has no field for is kept verbatim under the <c>renromex</c> extension,
/// which Postman ignores and which is what makes the round trip lossless inside renromex.
/// </summary>
public sealed class PostmanCollectionWriter : ICollectionFileWriter
{
    /// <summary>The schema URL Postman stamps on every file it writes.</summary>
    public const string Schema = "https://schema.getpostman.com/json/collection/v2.1.0/collection.json";

    /// <summary>The extension key the Postman app ignores and renromex reads.</summary>
    public const string RenromexKey = "renromex";

    /// <summary>
    /// Threshold for flushing pending bytes to the stream: 16 × 1024 = 16384 bytes. Output is
    /// pushed to the destination in chunks of roughly this size rather than once per item.
    /// </summary>
    private const int Held = 16 * 1024;

    private static readonly JsonWriterOptions Indented = new()
    {
        Indented = true,
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <inheritdoc/>
    public async Task WriteAsync(
        CollectionFile collection,
        Stream destination,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(collection);
        ArgumentNullException.ThrowIfNull(destination);

        var writer = new Utf8JsonWriter(destination, Indented);
        await using var disposal = writer.ConfigureAwait(false);

        writer.WriteStartObject();

        writer.WriteStartObject("info");
        // The "D" format gives the 36-character hyphenated form of the id.
        writer.WriteString("_postman_id", collection.Id.ToString("D"));
        writer.WriteString("name", collection.Name);
        writer.WriteString("schema", Schema);
        writer.WriteEndObject();

        writer.WriteStartArray("item");
        await ItemsAsync(writer, collection.Items, cancellationToken).ConfigureAwait(false);
        writer.WriteEndArray();

        // At collection level, NoAuth is left out just like Inherit, since there is no parent to
        // inherit from.
        if (collection.Settings.Auth.Type is not (AuthType.Inherit or AuthType.None))
        {
            Auth(writer, collection.Settings.Auth);
        }

        Variables(writer, collection.Settings.Variables);
        Events(writer, collection.Settings.PreRequestScript, collection.Settings.TestScript);

        writer.WriteStartObject(RenromexKey);
        if (collection.Color is { } color)
        {
            writer.WriteString("color", Named(color.ToString()));
        }
        if (collection.EnvironmentInUse is { } environment)
        {
            writer.WriteString("environment", environment);
        }
        // Always written, true or false, so the reader never has to assume a default.
        writer.WriteBoolean("secretsIncluded", collection.SecretsIncluded);
        ScopeExtras(writer, collection.Settings);
        writer.WriteEndObject();

        writer.WriteEndObject();
        // The final flush honours the cancellation token, and the disposal above then releases the
        // writer.
        await writer.FlushAsync(cancellationToken).ConfigureAwait(false);
    }

    private static async Task ItemsAsync(
        Utf8JsonWriter writer,
        IReadOnlyList<CollectionFileItem> items,
        CancellationToken cancellationToken)
    {
        foreach (var item in items)
        {
            if (item is CollectionFileFolder folder)
            {
                writer.WriteStartObject();
                writer.WriteString("name", folder.Name);

                writer.WriteStartArray("item");
                await ItemsAsync(writer, folder.Items, cancellationToken).ConfigureAwait(false);
                writer.WriteEndArray();

                // A folder's NoAuth is written explicitly, through the switch default, as
                // "noauth". Without it, Postman would treat the folder as inheriting the
                // collection's auth.
                if (folder.Settings.Auth.Type != AuthType.Inherit)
                {
                    Auth(writer, folder.Settings.Auth);
                }

                Variables(writer, folder.Settings.Variables);
                Events(writer, folder.Settings.PreRequestScript, folder.Settings.TestScript);

                // This condition mirrors exactly what ScopeExtras can write: headers, secret
                // variables, and extras for AwsSigV4 or OAuth2 only. A folder without these
                // therefore gets no empty renromex object. Keep the two in step.
                if (folder.Settings.Headers.Count > 0
                    || folder.Settings.Variables.Any(static variable => variable.Secret)
                    || HasExtras(folder.Settings.Auth))
                {
                    writer.WriteStartObject(RenromexKey);
                    ScopeExtras(writer, folder.Settings);
                    writer.WriteEndObject();
                }

                writer.WriteEndObject();
            }
            else if (item is CollectionFileRequest { Request: var request })
            {
                // An item that is neither a folder nor a request writes nothing, but it still
                // passes the flush check below.
                Request(writer, request);
            }

            // Flush once enough is held, not per request: a per-item flush turned every
            // request object into its own tiny write on the FileStream, and a large
            // import became thousands of sequential appends — slow on any disk, very
            // slow on a network one.
            if (writer.BytesPending >= Held)
            {
                // Flushing happens inside the recursion too, so a deep folder with many requests
                // still writes out in chunks of about 16384 bytes.
                await writer.FlushAsync(cancellationToken).ConfigureAwait(false);
            }
        }
    }

    /// <summary>Writes one request with its Postman <c>request</c> and the renromex extras.</summary>
    private static void Request(Utf8JsonWriter writer, SavedRequest request)
    {
        writer.WriteStartObject();
        writer.WriteString("name", request.Name);

        writer.WriteStartObject("request");
        writer.WriteString("method", request.Method.Name);

        Url(writer, request);

        writer.WriteStartArray("header");
        foreach (var header in request.Headers)
        {
            Row(writer, header);
        }
        writer.WriteEndArray();

        Body(writer, request.Body);

        // Postman reads a request without `auth` as inheriting its parent's.
        if (request.Auth.Type != AuthType.Inherit)
        {
            Auth(writer, request.Auth);
        }

        writer.WriteEndObject();

        Events(writer, request.PreRequestScript, request.TestScript);

        // An empty schema is treated the same as no schema, so it neither forces an renromex block nor
        // is written out.
        var schema = request.BodySchema is { Length: > 0 } ? request.BodySchema : null;
        var binary = request.Body.Type is BodyType.Binary;
        // The same mirroring applies to requests. Every branch written below is guarded by one of
        // these tests, so the renromex object is never empty.
        if (request.Assertions.Count > 0 || schema is not null || binary
            || HasExtras(request.Auth))
        {
            writer.WriteStartObject(RenromexKey);
            if (request.Assertions.Count > 0)
            {
                writer.WriteStartArray("assertions");
                foreach (var assertion in request.Assertions)
                {
                    Assertion(writer, assertion);
                }
                writer.WriteEndArray();
            }
            if (schema is not null)
            {
                writer.WriteString("bodySchema", schema);
            }
            if (binary)
            {
                // Postman's file body has no field for a content type, so it travels in the renromex
                // extension.
                writer.WriteString("binaryContentType", request.Body.BinaryContentType);
            }
            AuthExtras(writer, request.Auth);
            writer.WriteEndObject();
        }

        writer.WriteEndObject();
    }

    private static void Events(Utf8JsonWriter writer, string preRequestScript, string testScript)
    {
        // When both scripts are empty, no "event" key is written at all.
        if (preRequestScript.Length == 0 && testScript.Length == 0)
        {
            return;
        }

        writer.WriteStartArray("event");
        // The pre-request script is written before the test script. An empty script is skipped, so
        // a single-script scope gets a one-element array.
        foreach (var (listen, script) in new[] { ("prerequest", preRequestScript), ("test", testScript) })
        {
            if (script.Length == 0)
            {
                continue;
            }

            writer.WriteStartObject();
            writer.WriteString("listen", listen);
            writer.WriteStartObject("script");
            writer.WriteString("type", "text/javascript");
            writer.WriteStartArray("exec");
            // Postman keeps a script as a list of lines.
            foreach (var line in script.Split('\n'))
            {
                // Splitting on '\n' and trimming '\r' turns both "a\nb" and "a\r\nb" into ["a",
                // "b"]. A trailing newline produces an empty last line, which keeps the script
                // text intact when it is joined back.
                writer.WriteStringValue(line.TrimEnd('\r'));
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
    }

    private static void Url(Utf8JsonWriter writer, SavedRequest request)
    {
        var parts = AddressParts.Of(request.Url);

        writer.WriteStartObject("url");
        // "raw" always holds the address exactly as typed, placeholders included. The split parts
        // below are derived from it and are omitted when empty.
        writer.WriteString("raw", request.Url);
        if (parts.Protocol is { } protocol)
        {
            writer.WriteString("protocol", protocol);
        }

        if (parts.Host.Count > 0)
        {
            writer.WriteStartArray("host");
            foreach (var segment in parts.Host)
            {
                writer.WriteStringValue(segment);
            }
            writer.WriteEndArray();
        }
        if (parts.Port is { } port)
        {
            writer.WriteString("port", port);
        }
        if (parts.Path.Count > 0)
        {
            writer.WriteStartArray("path");
            foreach (var segment in parts.Path)
            {
                writer.WriteStringValue(segment);
            }
            writer.WriteEndArray();
        }

        // Query rows come from the request's parameters, including disabled ones, not from the
        // address text.
        if (request.Parameters.Count > 0)
        {
            writer.WriteStartArray("query");
            foreach (var parameter in request.Parameters)
            {
                Row(writer, parameter);
            }
            writer.WriteEndArray();
        }
        if (parts.Fragment is { } fragment)
        {
            writer.WriteString("hash", fragment);
        }

        // Path variables are written as key/value pairs only. They carry no enabled flag or
        // description.
        if (request.PathValues.Count > 0)
        {
            writer.WriteStartArray("variable");
            foreach (var value in request.PathValues)
            {
                writer.WriteStartObject();
                writer.WriteString("key", value.Name);
                writer.WriteString("value", value.Value);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }

        writer.WriteEndObject();
    }

    private static void Body(Utf8JsonWriter writer, BodyDraft body)
    {
        switch (body.Type)
        {
            case BodyType.Json:
                Raw(writer, body.Json, "json");
                break;
            case BodyType.Xml:
                Raw(writer, body.Xml, "xml");
                break;
            case BodyType.Text:
                Raw(writer, body.Text, "text");
                break;
            case BodyType.Form:
                writer.WriteStartObject("body");
                writer.WriteString("mode", "urlencoded");
                writer.WriteStartArray("urlencoded");
                foreach (var row in body.Form)
                {
                    Row(writer, row);
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
                break;
            case BodyType.Multipart:
                writer.WriteStartObject("body");
                writer.WriteString("mode", "formdata");
                writer.WriteStartArray("formdata");
                foreach (var part in body.Multipart)
                {
                    Part(writer, part);
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
                break;
            case BodyType.Binary:
                writer.WriteStartObject("body");
                writer.WriteString("mode", "file");
                writer.WriteStartObject("file");
                writer.WriteString("src", body.BinaryPath);
                writer.WriteEndObject();
                writer.WriteEndObject();
                break;
            case BodyType.GraphQl:
                writer.WriteStartObject("body");
                writer.WriteString("mode", "graphql");
                writer.WriteStartObject("graphql");
                writer.WriteString("query", body.GraphQlQuery);
                writer.WriteString("variables", body.GraphQlVariables);
                writer.WriteEndObject();
                writer.WriteEndObject();
                break;
        }
    }

    /// <summary>A raw body, with the language Postman shows it highlighted as.</summary>
    private static void Raw(Utf8JsonWriter writer, string text, string language)
    {
        writer.WriteStartObject("body");
        writer.WriteString("mode", "raw");
        writer.WriteString("raw", text);
        writer.WriteStartObject("options");
        writer.WriteStartObject("raw");
        writer.WriteString("language", language);
        writer.WriteEndObject();
        writer.WriteEndObject();
        writer.WriteEndObject();
    }

    private static void Part(Utf8JsonWriter writer, MultipartRow part)
    {
        writer.WriteStartObject();
        writer.WriteString("key", part.Name);
        // A file part writes its path under "src"; a text part writes its content under "value",
        // matching Postman's formdata rows.
        if (part.Kind is MultipartRowKind.File)
        {
            writer.WriteString("type", "file");
            writer.WriteString("src", part.Value);
        }
        else
        {
            writer.WriteString("type", "text");
            writer.WriteString("value", part.Value);
        }
        // An empty content type is omitted, just like a missing one.
        if (part.ContentType is { Length: > 0 } contentType)
        {
            writer.WriteString("contentType", contentType);
        }
        Turned(writer, part.Enabled, part.Description);
        writer.WriteEndObject();
    }

    private static void Row(Utf8JsonWriter writer, RequestRow row)
    {
        writer.WriteStartObject();
        writer.WriteString("key", row.Name);
        writer.WriteString("value", row.Value);
        Turned(writer, row.Enabled, row.Description);
        writer.WriteEndObject();
    }

    private static void Turned(Utf8JsonWriter writer, bool enabled, string description)
    {
        // Only disabled rows carry a flag. Postman reads a row without "disabled" as enabled.
        if (!enabled)
        {
            writer.WriteBoolean("disabled", true);
        }
        if (description.Length > 0)
        {
            writer.WriteString("description", description);
        }
    }

    private static void Variables(
        Utf8JsonWriter writer,
        IReadOnlyList<Contracts.Environments.VariableDraft> variables)
    {
        // An empty list writes no "variable" key. Secret variables are written here with their
        // values like any other; the renromex extension only marks them by name.
        if (variables.Count == 0)
        {
            return;
        }

        writer.WriteStartArray("variable");
        foreach (var variable in variables)
        {
            writer.WriteStartObject();
            writer.WriteString("key", variable.Name);
            writer.WriteString("value", variable.Value);
            writer.WriteString("type", "string");
            if (variable.Description.Length > 0)
            {
                writer.WriteString("description", variable.Description);
            }
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
    }

    private static void ScopeExtras(Utf8JsonWriter writer, ScopeSettingsDraft settings)
    {
        if (settings.Headers.Count > 0)
        {
            writer.WriteStartArray("headers");
            foreach (var header in settings.Headers)
            {
                Row(writer, header);
            }
            writer.WriteEndArray();
        }

        var secrets = settings.Variables.Where(static variable => variable.Secret).ToList();
        if (secrets.Count > 0)
        {
            // Names only. Each one refers to an entry in this scope's "variable" list, which reads
            // back as secret.
            writer.WriteStartArray("secretVariables");
            foreach (var variable in secrets)
            {
                writer.WriteStringValue(variable.Name);
            }
            writer.WriteEndArray();
        }

        AuthExtras(writer, settings.Auth);
    }

    /// <summary>Writes one authorization scheme under <c>auth</c>.</summary>
    private static void Auth(Utf8JsonWriter writer, AuthDraft auth)
    {
        writer.WriteStartObject("auth");
        switch (auth.Type)
        {
            case AuthType.Bearer:
                Kind(writer, "bearer", ("token", auth.Token));
                break;
            case AuthType.Basic:
                Kind(writer, "basic", ("username", auth.User), ("password", auth.Password));
                break;
            case AuthType.Digest:
                Kind(writer, "digest", ("username", auth.User), ("password", auth.Password));
                break;
            case AuthType.Ntlm:
                Kind(writer, "ntlm", ("username", auth.User), ("password", auth.Password), ("domain", auth.Domain));
                break;
            case AuthType.ApiKey:
                Kind(writer, "apikey",
                    ("key", auth.KeyName),
                    ("value", auth.KeyValue),
                    ("in", auth.KeyLocation == ApiKeyLocation.Query ? "query" : "header"));
                break;
            case AuthType.AwsSignature:
                Kind(writer, "awsv4",
                    ("accessKey", auth.AwsAccessKeyId),
                    ("secretKey", auth.AwsSecretKey),
                    ("sessionToken", auth.AwsSessionToken),
                    ("region", auth.AwsRegion),
                    ("service", auth.AwsService));
                break;
            // Attributes that have no Postman key, such as discovery, audience and the redirect
            // settings, are written under the renromex "oauth2" object by AuthExtras.
            case AuthType.OAuth2:
                // Postman's own shape for the flow's attributes; the rest — what the
                // token was, what it has left — cannot survive the open file and is
                // not the user's, so it is left out.
                Kind(writer, "oauth2",
                    ("grant_type", GrantOf(auth.OAuth.Flow)),
                    ("authUrl", auth.OAuth.AuthorizationEndpoint ?? string.Empty),
                    ("accessTokenUrl", auth.OAuth.TokenEndpoint ?? string.Empty),
                    ("clientId", auth.OAuth.ClientId),
                    ("clientSecret", auth.OAuthClientSecret),
                    ("scope", auth.OAuth.Scope ?? string.Empty),
                    ("username", auth.OAuth.Username ?? string.Empty),
                    ("password", auth.OAuthPassword),
                    ("client_authentication",
                        auth.OAuth.SecretPlacement == Jalronor.Sdk.Desktop.OAuth.Settings.OAuthSecretPlacement.Header
                            ? "header"
                            : "body"),
                    ("headerPrefix", auth.OAuthPrefix),
                    ("addTokenTo", "header"));
                break;
            // This branch covers NoAuth and any scheme not listed above, all of which are written
            // as "noauth".
            default:
                writer.WriteString("type", "noauth");
                break;
        }
        writer.WriteEndObject();
    }

    /// <summary>Writes one auth kind's attributes — Postman's list of key/value/type triples.</summary>
    private static void Kind(
        Utf8JsonWriter writer,
        string type,
        params ReadOnlySpan<(string Key, string Value)> attributes)
    {
        writer.WriteString("type", type);
        // Postman names the attribute array after the type, so "bearer" gets a "bearer" array.
        // Every value is written with type "string".
        writer.WriteStartArray(type);
        foreach (var (key, value) in attributes)
        {
            writer.WriteStartObject();
            writer.WriteString("key", key);
            writer.WriteString("value", value);
            writer.WriteString("type", "string");
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
    }

    /// <summary>Whether the scheme carries settings beyond what <c>auth</c> says.</summary>
    private static bool HasExtras(AuthDraft auth) =>
        auth.Type is AuthType.AwsSignature or AuthType.OAuth2;

    /// <summary>Writes the scheme's settings the open file cannot express.</summary>
    private static void AuthExtras(Utf8JsonWriter writer, AuthDraft auth)
    {
        if (auth.Type == AuthType.AwsSignature)
        {
            writer.WriteStartObject("aws");
            writer.WriteString("source", Named(auth.AwsSource.ToString()));
            writer.WriteString("profile", auth.AwsProfile);
            writer.WriteBoolean("signBody", auth.AwsSignBody);
            writer.WriteEndObject();
        }
        else if (auth.Type == AuthType.OAuth2)
        {
            var oauth = auth.OAuth;
            writer.WriteStartObject("oauth2");
            writer.WriteString("flow", Named(oauth.Flow.ToString()));
            writer.WriteBoolean("usesDiscovery", oauth.UsesDiscovery);
            writer.WriteString("issuer", oauth.Issuer ?? string.Empty);
            writer.WriteString("deviceAuthorizationEndpoint", oauth.DeviceAuthorizationEndpoint ?? string.Empty);
            writer.WriteString("audience", oauth.Audience ?? string.Empty);
            // When no redirect port is set, the key is left out rather than written as null.
            if (oauth.RedirectPort is { } port)
            {
                writer.WriteNumber("redirectPort", port);
            }
            writer.WriteString("redirectHost", Named(oauth.RedirectHost.ToString()));
            writer.WriteString("redirectPath", oauth.RedirectPath);
            writer.WriteStartObject("extraParameters");
            // Each extra parameter becomes its own property. A repeated name would appear twice in
            // the object.
            foreach (var (name, value) in oauth.ExtraParameters)
            {
                writer.WriteString(name, value);
            }
            writer.WriteEndObject();
            writer.WriteEndObject();
        }
    }

    /// <summary>Writes one expectation in renromex's own terms.</summary>
    private static void Assertion(Utf8JsonWriter writer, Contracts.Assertions.AssertionDraft assertion)
    {
        writer.WriteStartObject();
        writer.WriteBoolean("enabled", assertion.Enabled);
        writer.WriteString("subject", Named(assertion.Subject.ToString()));
        writer.WriteString("selector", assertion.Selector);
        writer.WriteString("comparison", Named(assertion.Comparison.ToString()));
        writer.WriteString("expected", assertion.Expected);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Every flow other than the three named maps to "authorization_code". The exact flow is kept
    /// separately under the renromex extension's "flow", so nothing is lost on the way back.
    /// </summary>
    private static string GrantOf(Jalronor.Sdk.Desktop.OAuth.Settings.OAuthFlow flow) => flow switch
    {
        Jalronor.Sdk.Desktop.OAuth.Settings.OAuthFlow.ClientCredentials => "client_credentials",
        Jalronor.Sdk.Desktop.OAuth.Settings.OAuthFlow.Password => "password_credentials",
        Jalronor.Sdk.Desktop.OAuth.Settings.OAuthFlow.Implicit => "implicit",
        _ => "authorization_code",
    };

    /// <summary>
    /// Enum names become camelCase, for example "ClientCredentials" becomes "clientCredentials", so
    /// the renromex block uses the same style as the rest of the file.
    /// </summary>
    private static string Named(string name) => JsonNamingPolicy.CamelCase.ConvertName(name);

    /// <summary>The parts of an renromex address that Postman's <c>url</c> object is made of.</summary>
    private sealed record AddressParts(
        string? Protocol,
        IReadOnlyList<string> Host,
        string? Port,
        IReadOnlyList<string> Path,
        string? Fragment)
    {
        /// <summary>Splits an address into Postman's scheme/host/port/path/fragment.</summary>
        /// <remarks>
        /// The address is not required to parse as a URL — renromex keeps what the user
        /// typed, placeholders included — so the split is done by hand: cut the
        /// fragment and the query first (Postman keeps both in their own fields),
        /// take an explicit scheme, then split the authority from the path.
        /// </remarks>
        public static AddressParts Of(string url)
        {
            var fragment = url.IndexOf('#', StringComparison.Ordinal);
            var markedFragment = fragment < 0 ? null : url[(fragment + 1)..];
            var rest = fragment < 0 ? url : url[..fragment];

            var query = rest.IndexOf('?', StringComparison.Ordinal);
            // The query text is dropped here because the query rows are written from the request's
            // parameters, not parsed back out of the address.
            rest = query < 0 ? rest : rest[..query];

            string? protocol = null;
            // Without "://" there is no protocol, and the whole remainder is read as authority
            // plus path. For example, "{{base}}/users" gives host [{{base}}] and path [users].
            var scheme = rest.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
            {
                protocol = rest[..scheme];
                rest = rest[(scheme + 3)..];
            }

            var path = rest.IndexOf('/', StringComparison.Ordinal);
            var authority = path < 0 ? rest : rest[..path];
            // A trailing slash leaves an empty last segment: "h/a/" gives path [a, ""]. With no
            // slash at all, the path list is empty rather than holding one empty entry.
            var pathText = path < 0 ? string.Empty : rest[(path + 1)..];

            string? port = null;
            // The last ':' is used so that "{{host}}:{{port}}" yields port "{{port}}". For "[::1]"
            // the suffix "1]" is not a port, so the whole bracketed address stays in host. For
            // "[::1]:80" the port is "80".
            var portStart = authority.LastIndexOf(':');
            if (portStart >= 0 && IsAPort(authority[(portStart + 1)..]))
            {
                port = authority[(portStart + 1)..];
                authority = authority[..portStart];
            }

            // An empty authority gives an empty host list, so the host key is omitted rather than
            // written as [""].
            return new AddressParts(
                protocol,
                authority.Length == 0 ? Array.Empty<string>() : authority.Split('.'),
                port,
                path < 0 ? Array.Empty<string>() : pathText.Split('/'),
                markedFragment);
        }

        /// <summary>Whether a <c>:</c> suffix is a port rather than part of an IPv6 address.</summary>
        private static bool IsAPort(string text) =>
            (text.Length > 0 && int.TryParse(text, System.Globalization.NumberStyles.None,
                    System.Globalization.CultureInfo.InvariantCulture, out _))
            || (text.StartsWith("{{", StringComparison.Ordinal) && text.EndsWith("}}", StringComparison.Ordinal));
    }
}
