using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using SylaZa.Application.Transfer;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Transfer;
using SylaZa.Domain.Sending;

namespace SylaZa.Infrastructure.Transfer;

/// <summary>
/// The HTTP archive (HAR 1.2) reader. Unlike every other format, a HAR file holds recorded exchanges,
/// so reading one also yields the captured calls: each becomes a saved request plus the response that was seen.
/// </summary>
public sealed class HarReader : ICollectionFileReader
{
    /// <summary>
    /// The largest response body kept on a captured call (ten mebibytes). Anything larger is cut off at
    /// this size and recorded as truncated, so a single large download cannot make a capture heavy.
    /// </summary>
    public const int MaximumBodyBytes = 10 * 1024 * 1024;

    /// <summary>Gets the name a file takes when it carries none of its own.</summary>
    private const string Unnamed = "HAR";

    /// <summary>The headers a written message is given afresh, so a capture's copy of them is set aside.</summary>
    private static readonly IReadOnlySet<string> Written = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "Content-Length", "Host", "Connection",
    };

    /// <summary>The extensions of the static resources a page loads: images, fonts, styles and scripts.</summary>
    private static readonly IReadOnlySet<string> StaticExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        ".png", ".jpg", ".jpeg", ".gif", ".webp", ".avif", ".svg", ".ico", ".bmp",
        ".woff", ".woff2", ".ttf", ".otf", ".eot",
        ".css", ".js", ".mjs", ".map",
    };

    /// <summary>The media types of the same resources, where the address's own extension says nothing.</summary>
    private static readonly string[] StaticTypes =
    [
        "image/", "font/", "text/css", "text/javascript", "application/javascript",
        "application/x-javascript", "application/ecmascript", "application/font-",
        "application/x-font-", "application/vnd.ms-fontobject",
    ];

    /// <inheritdoc/>
    public ImportedCollection? Read(CollectionFileContent content)
    {
        ArgumentNullException.ThrowIfNull(content);
        var document = content.Json;
        if (document is null)
            return null;
        try
        {
            // A JsonException while walking the document means the file is not read as a HAR,
            // rather than failing the import.
            return Collection(document.RootElement);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>Reads a whole HAR file, or returns <c>null</c> when it is not one.</summary>
    public ImportedCollection? Read(ReadOnlyMemory<byte> content)
    {
        using var file = new CollectionFileContent(content);
        return Read(file);
    }

    /// <summary>The whole file as one collection, its exchanges carried alongside it as captured calls.</summary>
    private static ImportedCollection? Collection(JsonElement root)
    {
        if (root.ValueKind != JsonValueKind.Object || PostmanJson.Property(root, "log") is not { ValueKind: JsonValueKind.Object } log
            || PostmanJson.Property(log, "entries") is not { ValueKind: JsonValueKind.Array } recorded)
        {
            return null;
        }

        // Entries whose request is missing or whose address is not absolute http or https are
        // dropped here, so the call list can be shorter than the recorded entries.
        var calls = recorded.EnumerateArray().Select(Call).OfType<CapturedCall>().ToList();
        // The first recorded page's title names the collection; without one, the first call's host does.
        var title = PostmanJson.Array(log, "pages")
            .Select(page => PostmanJson.Text(page, "title")?.Trim())
            .FirstOrDefault();
        // An empty or blank page title falls back to the first kept call's host, and with no calls
        // at all to the fixed unnamed label.
        var name = string.IsNullOrEmpty(title) ? calls.FirstOrDefault()?.Host ?? Unnamed : title;

        return new ImportedCollection
        {
            Format = CollectionImportFormat.Har,
            Collection = new CollectionFile { Id = Guid.Empty, Name = name },
            Calls = calls,
        }.Capturing(Enumerable.Range(0, calls.Count), true);
    }

    /// <summary>One recorded exchange, or <c>null</c> when its destination is not an HTTP address.</summary>
    private static CapturedCall? Call(JsonElement entry)
    {
        if (PostmanJson.Property(entry, "request") is not { ValueKind: JsonValueKind.Object } sent
            || !Uri.TryCreate(PostmanJson.Text(sent, "url")?.Trim(), UriKind.Absolute, out var address)
            || address.Scheme is not ("http" or "https"))
        {
            return null;
        }

        var method = PostmanCollectionReader.MethodOf(PostmanJson.Text(sent, "method"));
        var headers = Headers(sent).ToList();

        // A credential header is lifted into the auth selector for the basic and bearer schemes a header
        // names plainly. Anything else stays where the recorder wrote it.
        var auth = AuthDraft.None;
        // Only the first Authorization header is considered; any later ones stay as headers. It is
        // removed only when AuthOf accepts its value, so an unrecognised scheme keeps the header
        // and still flags the call as carrying credentials.
        if (headers.FindIndex(header => Is(header, "Authorization")) is var i && i >= 0 && AuthOf(headers[i].Value) is { } lifted)
        {
            auth = lifted;
            headers.RemoveAt(i);
        }

        // What the message carried in its own header as it was sent. The `cookies` array is the recorder's
        // parse of that header, so its copy wins when both are present.
        var cookies = string.Join("; ", PostmanJson.Array(sent, "cookies")
            .Select(cookie => (Name: PostmanJson.Text(cookie, "name"), Value: PostmanJson.Text(cookie, "value") ?? string.Empty))
            .Where(cookie => cookie.Name is { Length: > 0 })
            .Select(cookie => $"{cookie.Name}={cookie.Value}"));
        // When the recorder parsed no cookies, the recorded Cookie header is kept as it was. When
        // it did, every Cookie header is replaced by one built from the parsed pairs, so
        // duplicates collapse into a single header.
        if (cookies.Length > 0)
        {
            headers.RemoveAll(header => Is(header, "Cookie"));
            headers.Add(new RequestRow { Name = "Cookie", Value = cookies, Enabled = true });
        }

        var response = Response(entry, method.Name, address);
        return new CapturedCall
        {
            Host = address.Authority,
            Static = IsStatic(response?.ContentType, address),
            CarriesCredentials = headers.Any(CarriesCredential) || auth.Type is not AuthType.None,
            Request = new SavedRequest
            {
                Id = Guid.Empty,
                Name = $"{method.Name} {address.AbsolutePath}",
                Method = method,
                Url = address.OriginalString.Trim(),
                Parameters = Rows(sent, "queryString"),
                Headers = headers,
                Auth = auth,
                Body = PostmanJson.Property(sent, "postData") is { ValueKind: JsonValueKind.Object } posted
                    ? Body(posted) : BodyDraft.None,
            },
            Response = response,
        };
    }

    /// <summary>The headers a request message was given, with the pseudo-headers an HTTP/2 message carries discarded.</summary>
    private static IEnumerable<RequestRow> Headers(JsonElement message) =>
        Rows(message, "headers").Where(header => !header.Name.StartsWith(':') && !Written.Contains(header.Name));

    /// <summary>The named rows one part of a message holds, each enabled.</summary>
    private static List<RequestRow> Rows(JsonElement holder, string name) =>
        PostmanJson.Array(holder, name)
            .Select(row => (Name: PostmanJson.Text(row, "name")?.Trim(), Value: PostmanJson.Text(row, "value") ?? string.Empty))
            .Where(row => row.Name is { Length: > 0 })
            .Select(row => new RequestRow { Name = row.Name!, Value = row.Value, Enabled = true })
            .ToList();

    /// <summary>Whether a header has the given name, whatever case either uses.</summary>
    private static bool Is(RequestRow header, string name) =>
        string.Equals(header.Name, name, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The credential an <c>Authorization</c> header names, where the scheme is one the auth selector
    /// speaks. Only a well-formed value is lifted: a scheme such as <c>Negotiate</c> carries tokens the
    /// selector's schemes do not represent, so the header is left where it was recorded.
    /// </summary>
    private static AuthDraft? AuthOf(string value)
    {
        // Splitting into at most two parts keeps any further spaces inside the credential. A bare
        // scheme with no credential gives one part and is not lifted.
        var space = value.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (space.Length != 2)
            return null;
        if (string.Equals(space[0], "Bearer", StringComparison.OrdinalIgnoreCase))
            return new AuthDraft { Type = AuthType.Bearer, Token = space[1] };

        if (!string.Equals(space[0], "Basic", StringComparison.OrdinalIgnoreCase))
            return null;
        try
        {
            // The decoded pair splits on the first colon only, so a password may itself contain
            // colons. A value with no colon, invalid base64, or a value the decoder rejects yields
            // no auth, and the header stays.
            var decoded = Encoding.UTF8.GetString(Convert.FromBase64String(space[1])).Split(':', 2);
            return decoded.Length != 2 ? null : new AuthDraft { Type = AuthType.Basic, User = decoded[0], Password = decoded[1] };
        }
        catch (FormatException)
        {
            return null;
        }
    }

    /// <summary>Whether a header carries a credential: a cookie, an authorization, or a name that speaks of a token, key or secret.</summary>
    private static bool CarriesCredential(RequestRow header) =>
        Is(header, "Cookie") || Is(header, "Authorization") || Is(header, "Proxy-Authorization")
        || header.Name.Contains("token", StringComparison.OrdinalIgnoreCase)
        || header.Name.Contains("api-key", StringComparison.OrdinalIgnoreCase)
        || header.Name.Contains("apikey", StringComparison.OrdinalIgnoreCase)
        || header.Name.Contains("secret", StringComparison.OrdinalIgnoreCase);

    /// <summary>The body a message was sent with, read by the media type named on it.</summary>
    private static BodyDraft Body(JsonElement posted)
    {
        // Parameters after a semicolon, such as a charset or boundary, are dropped and the type
        // lower-cased, so the comparisons below are exact and ordinal.
        var media = (PostmanJson.Text(posted, "mimeType") ?? string.Empty).Split(';', 2)[0].Trim().ToLowerInvariant();
        var text = PostmanJson.Text(posted, "text") ?? string.Empty;
        var parameters = PostmanJson.Array(posted, "params").ToList();
        if (media is "application/x-www-form-urlencoded")
            return new BodyDraft { Type = BodyType.Form, Form = parameters.Count > 0 ? Rows(posted, "params") : Form(text) };

        // Uploaded file parts are left out; only named text fields become multipart rows.
        if (media.StartsWith("multipart/form-data", StringComparison.Ordinal))
            return new BodyDraft
            {
                Type = BodyType.Multipart,
                Multipart = new List<MultipartRow>(parameters.Where(IsField).Select(part => new MultipartRow
                {
                    Name = PostmanJson.Text(part, "name"),
                    Value = PostmanJson.Text(part, "value") ?? string.Empty,
                    Enabled = true,
                })),
            };

        // Any other media type with empty text has no body at all, even if the type was named.
        if (text.Length == 0)
            return BodyDraft.None;
        // A type containing json, such as application/problem+json, is kept as JSON; xml is tested
        // after it, and anything else is raw text.
        if (media.Contains("json", StringComparison.Ordinal))
            return new BodyDraft { Type = BodyType.Json, Json = text };
        return media.Contains("xml", StringComparison.Ordinal)
            ? new BodyDraft { Type = BodyType.Xml, Xml = text }
            : new BodyDraft { Type = BodyType.Text, Text = text };
    }

    /// <summary>Whether a multipart part is a named field rather than an uploaded file.</summary>
    private static bool IsField(JsonElement part) =>
        PostmanJson.Property(part, "fileName") is null && PostmanJson.Text(part, "name") is { Length: > 0 };

    /// <summary>A urlencoded body's fields, taken from the text where a recorder kept none of its own.</summary>
    private static List<RequestRow> Form(string text) =>
        text.Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(pair => pair.Split('=', 2))
            .Select(pair => new RequestRow { Name = Decoded(pair[0]), Value = pair.Length > 1 ? Decoded(pair[1]) : string.Empty, Enabled = true })
            .Where(row => row.Name.Length > 0)
            .ToList();

    /// <summary>A urlencoded name or value back to its reading, with <c>+</c> where most encoders write a space.</summary>
    private static string Decoded(string encoded) => Uri.UnescapeDataString(encoded.Replace('+', ' '));

    /// <summary>The exchange's answer, read from the archive rather than rebuilt through the sending path.</summary>
    private static KeptResponse? Response(JsonElement entry, string method, Uri address)
    {
        // A response with no numeric, positive status is treated as absent, for example an
        // exchange the browser aborted, which a recorder may write with status 0.
        if (PostmanJson.Property(entry, "response") is not { ValueKind: JsonValueKind.Object } answer
            || PostmanJson.Property(answer, "status") is not { ValueKind: JsonValueKind.Number } status
            || !status.TryGetInt32(out var code) || code <= 0)
        {
            return null;
        }

        // Response headers go through the same filter as request headers, so pseudo-headers and
        // the rewritten headers are not kept on the captured answer.
        var headers = Headers(answer).Select(header => new HttpHeader(header.Name, header.Value)).ToList();
        // HarBody.Of caps the kept body at the maximum and reports the full size, so a size above
        // the cap is what marks the response truncated.
        var (body, size) = PostmanJson.Property(answer, "content") is { } content
            ? HarBody.Of(content, MaximumBodyBytes)
            : ([], 0L);

        // The answer's own Content-Type header first, the archive's type on the content only where there is none.
        var type = headers.FirstOrDefault(header => string.Equals(header.Name, "Content-Type", StringComparison.OrdinalIgnoreCase))?.Value
            ?? (PostmanJson.Property(answer, "content") is { } described ? PostmanJson.Text(described, "mimeType") is { Length: > 0 } kind ? kind : null : null);

        return new KeptResponse
        {
            Id = Guid.NewGuid(),
            ReceivedAt = DateTimeOffset.TryParse(PostmanJson.Text(entry, "startedDateTime"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var when) ? when : DateTimeOffset.UnixEpoch,
            Method = method,
            Address = address.OriginalString.Trim(),
            StatusCode = code,
            ReasonPhrase = PostmanJson.Text(answer, "statusText") ?? string.Empty,
            Headers = headers,
            ContentType = type,
            Duration = PostmanJson.Property(entry, "time") is { ValueKind: JsonValueKind.Number } elapsed && elapsed.TryGetDouble(out var milliseconds) && milliseconds > 0
                ? TimeSpan.FromMilliseconds(milliseconds) : TimeSpan.Zero,
            Size = size,
            Truncated = size > MaximumBodyBytes,
            Body = body,
        };
    }

    /// <summary>Whether a response is a resource a page loads rather than one an action produced, by its type or its address.</summary>
    private static bool IsStatic(string? contentType, Uri address)
    {
        // The media type is matched by prefix, so a type like image/png matches the image/ entry;
        // either the type or the address extension is enough to mark a call static.
        var media = (contentType ?? string.Empty).Split(';', 2)[0].Trim();
        return StaticTypes.Any(type => media.StartsWith(type, StringComparison.OrdinalIgnoreCase))
            || StaticExtensions.Contains(Path.GetExtension(address.AbsolutePath));
    }
}
