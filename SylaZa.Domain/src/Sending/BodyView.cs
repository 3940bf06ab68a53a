/*
 * Decides how a response body should be displayed and produces the text to show. `Of` is the entry
 * point. When a Content-Type parses, its media type picks the view: image, JSON, XML, HTML, text
 * or binary. When it does not, `Sniffed` looks at the bytes instead, checking image signatures
 * first and then leading markup. The JSON and XML views are re-indented when the body parses and
 * otherwise kept as the raw text. All settings are static and shared read-only across calls.
 */
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Xml;
using System.Xml.Linq;

namespace SylaZa.Domain.Sending;

/// <summary>
/// What the reader should show for a response body, decided from its bytes.
/// </summary>
public sealed record BodyView
{
    private const string Svg = "image/svg+xml";

    /// <summary>
    /// Throws on invalid bytes instead of substituting, so `Sniffed` can treat any undecodable body
    /// as binary.
    /// </summary>
    private static readonly UTF8Encoding StrictUtf8 = new(false, throwOnInvalidBytes: true);

    private static readonly JsonWriterOptions Indented = new()
    {
        Indented = true,
        IndentSize = 2,
        NewLine = "\n",
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    /// <summary>
    /// A document with a DTD throws `XmlException`, so `ReindentedXml` returns null and the raw
    /// text is shown instead.
    /// </summary>
    private static readonly XmlReaderSettings StrictXml = new()
    {
        DtdProcessing = DtdProcessing.Prohibit,
        XmlResolver = null
    };

    /// <summary>
    /// The declaration is omitted here because `ReindentedXml` writes it itself ahead of the nodes.
    /// </summary>
    private static readonly XmlWriterSettings IndentedXml = new()
    {
        Indent = true,
        IndentChars = "  ",
        NewLineChars = "\n",
        NewLineHandling = NewLineHandling.Replace,
        OmitXmlDeclaration = true
    };

    /// <summary>
    /// Media types outside text/ that are still shown as text; they must be lowercase because they
    /// are compared ordinally against the lowered media type.
    /// </summary>
    private static readonly string[] TextTypes =
    [
        "application/json", "application/javascript", "application/ecmascript",
        "application/x-www-form-urlencoded", "application/graphql", "application/yaml"
    ];

    private static readonly string[] ImageTypes =
    [
        "image/png", "image/jpeg", "image/gif", "image/webp", "image/svg+xml", "image/bmp",
        "image/x-icon"
    ];

    public required BodyKind Kind { get; init; }

    /// <summary>The text to show: exact for Text and Html, re-indented for Json and Xml.</summary>
    public string? Text { get; init; }

    /// <summary>The media type of an image, cleaned of its parameters.</summary>
    public string? ImageType { get; init; }

    /// <summary>
    /// An empty body is reported as Empty whatever the Content-Type says, because that check comes
    /// before any parsing.
    /// </summary>
    public static BodyView Of(string? contentType, ReadOnlySpan<byte> body)
    {
        if (body.IsEmpty) return new BodyView { Kind = BodyKind.Empty };

        if (contentType is null
            || !MediaTypeHeaderValue.TryParse(contentType, out var parsed)
            || parsed.MediaType is null)
            return Sniffed(body);

        // Lowered so every later ordinal comparison is case-insensitive; for example
        // "Application/JSON; charset=utf-8" gives "application/json".
        var media = parsed.MediaType.ToLowerInvariant();
        var encoding = EncodingOf(parsed.CharSet);

        // Only SVG carries Text, decoded with the declared charset, because it is markup; the
        // other images keep Text null.
        if (ImageTypes.Contains(media, StringComparer.Ordinal))
            return new BodyView
            {
                Kind = BodyKind.Image, ImageType = media,
                Text = media == Svg ? encoding.GetString(body) : null
            };

        // JSON is always parsed as UTF-8, ignoring the charset. Unparseable JSON falls through and
        // ends as Text, because `IsText` accepts JSON types.
        if (IsJson(media) && Reindented(body) is { } json) return new BodyView { Kind = BodyKind.Json, Text = json };
        // XML types always give the Xml kind, even when the body does not parse.
        if (IsXml(media)) return XmlOf(encoding.GetString(body));
        if (media == "text/html") return new BodyView { Kind = BodyKind.Html, Text = encoding.GetString(body) };
        // Any other media type that is not text is shown as Binary, without sniffing.
        if (!IsText(media)) return new BodyView { Kind = BodyKind.Binary };

        return new BodyView { Kind = BodyKind.Text, Text = encoding.GetString(body) };
    }

    private static bool IsJson(string media) =>
        media == "application/json" || media.EndsWith("+json", StringComparison.Ordinal);

    private static bool IsXml(string media) =>
        media is "application/xml" or "text/xml" || media.EndsWith("+xml", StringComparison.Ordinal);

    private static bool IsText(string media) =>
        media.StartsWith("text/", StringComparison.Ordinal)
        || IsJson(media)
        || TextTypes.Contains(media, StringComparer.Ordinal);

    /// <summary>The response's own encoding, UTF-8 when the label is absent or unknown.</summary>
    private static Encoding EncodingOf(string? charset)
    {
        if (string.IsNullOrWhiteSpace(charset)) return Encoding.UTF8;

        try
        {
            // Quotes and spaces are stripped first, so a charset of "\"utf-8\"" resolves to utf-8.
            return Encoding.GetEncoding(charset.Trim('"', ' '));
        }
        catch (ArgumentException)
        {
            return Encoding.UTF8;
        }
    }

    /// <summary>
    /// The value re-indented with two spaces, or null when the bytes do not parse.
    /// </summary>
    private static string? Reindented(ReadOnlySpan<byte> body)
    {
        try
        {
            var reader = new Utf8JsonReader(body);
            using var document = JsonDocument.ParseValue(ref reader);
            var output = new System.IO.MemoryStream();
            using (var writer = new Utf8JsonWriter(output, Indented))
                document.WriteTo(writer);
            // `GetBuffer` can be longer than the written data, so only `Length` bytes are decoded.
            // The writer is disposed above first so that its output is flushed.
            return Encoding.UTF8.GetString(output.GetBuffer(), 0, (int)output.Length);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static BodyView XmlOf(string text) =>
        new() { Kind = BodyKind.Xml, Text = ReindentedXml(text) ?? text };

    private static string? ReindentedXml(string text)
    {
        try
        {
            XDocument document;
            using (var reader = XmlReader.Create(new System.IO.StringReader(text), StrictXml))
                document = XDocument.Load(reader);

            var output = new StringBuilder();
            // XDocument keeps the declaration apart from its nodes, so it is written by hand.
            // `<?xml version="1.0"?><a><b/></a>` becomes the declaration line, then "<a>", "  <b
            // />" and "</a>" on separate lines.
            if (document.Declaration is { } declaration) output.Append(declaration).Append('\n');
            using (var writer = XmlWriter.Create(output, IndentedXml))
                foreach (var node in document.Nodes()) node.WriteTo(writer);
            return output.ToString();
        }
        catch (XmlException)
        {
            return null;
        }
    }

    /// <summary>
    /// The body sniffed when the server gave no usable Content-Type. Magic numbers first, then
    /// text only when UTF-8 decodes cleanly with no control characters other than whitespace.
    /// </summary>
    private static BodyView Sniffed(ReadOnlySpan<byte> body)
    {
        // Signatures are checked before decoding because image bytes would otherwise fail UTF-8 or
        // count as binary.
        if (SignedImage(body) is { } image) return new BodyView { Kind = BodyKind.Image, ImageType = image };

        string text;
        try
        {
            text = StrictUtf8.GetString(body);
        }
        catch (DecoderFallbackException)
        {
            return new BodyView { Kind = BodyKind.Binary };
        }

        // A decoded control character such as NUL marks the body as binary. Tabs and newlines pass
        // because they count as whitespace.
        if (text.Any(character => char.IsControl(character) && !char.IsWhiteSpace(character)))
            return new BodyView { Kind = BodyKind.Binary };

        // Leading whitespace is skipped so that indented markup is still recognised.
        var trimmed = text.AsSpan().TrimStart();
        if (trimmed.StartsWith("<svg".AsSpan(), StringComparison.OrdinalIgnoreCase))
            return new BodyView { Kind = BodyKind.Image, ImageType = Svg, Text = text };
        if (trimmed.StartsWith("<!doctype html".AsSpan(), StringComparison.OrdinalIgnoreCase)
            || trimmed.StartsWith("<html".AsSpan(), StringComparison.OrdinalIgnoreCase))
            return new BodyView { Kind = BodyKind.Html, Text = text };
        // The check is case-sensitive. The Xml kind is kept even when the text does not parse.
        if (trimmed.StartsWith("<?xml".AsSpan(), StringComparison.Ordinal)) return XmlOf(text);
        // A bare tag start such as "<a" counts as XML only if it actually parses; otherwise the
        // body stays plain text. The length check guards the index.
        if (trimmed.Length > 1 && trimmed[0] == '<' && char.IsLetter(trimmed[1])
            && ReindentedXml(text) is { } xml)
            return new BodyView { Kind = BodyKind.Xml, Text = xml };

        return new BodyView { Kind = BodyKind.Text, Text = text };
    }

    private static string? SignedImage(ReadOnlySpan<byte> body)
    {
        if (body.StartsWith(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A })) return "image/png";
        if (body.StartsWith(new byte[] { 0xFF, 0xD8, 0xFF })) return "image/jpeg";
        if (body.StartsWith("GIF87a"u8) || body.StartsWith("GIF89a"u8)) return "image/gif";
        // The length check keeps `Slice(8, 4)` in range for bodies shorter than twelve bytes.
        if (body.Length >= 12 && body.StartsWith("RIFF"u8) && body.Slice(8, 4).SequenceEqual("WEBP"u8))
            return "image/webp";
        if (body.StartsWith(new byte[] { 0x00, 0x00, 0x01, 0x00 })) return "image/x-icon";
        return null;
    }
}
