using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using SylaZa.Domain.Sending;
using Jalronor.Sdk.Domain;

namespace SylaZa.Domain.Requests;

/// <summary>
/// The request body. <see cref="RequestBodyKind.Json"/>, <see cref="RequestBodyKind.Text"/>, and
/// <see cref="RequestBodyKind.Xml"/> are kept as the writer typed them, character by character:
/// reformatting a payload the server rejects only for one character answers a request the file
/// never contained. <see cref="RequestBodyKind.GraphQl"/> keeps the query and its variables
/// apart, because that is how GraphQL servers read them and how the file should too.
/// <see cref="RequestBodyKind.Form"/> is the decoded pairs, <see cref="RequestBodyKind.Multipart"/>
/// the parts, and <see cref="RequestBodyKind.Binary"/> the file whose contents are streamed at send
/// time.
/// </summary>
public sealed record RequestBody
{
    /// <summary>
    /// The largest body a request may carry. A request is a text file the writer keeps; a body
    /// this large is not a request but an upload, and uploads are <see cref="RequestBodyKind.Multipart"/>
    /// or <see cref="RequestBodyKind.Binary"/>, streamed from disk rather than held whole and
    /// carried through the file format and the source control diff.
    /// </summary>
    public const int MaximumTextBytes = 5 * 1024 * 1024;

    /// <summary>The content type every JSON body carries unless a header row overrides it.</summary>
    public const string JsonContentType = "application/json";

    /// <summary>The content type a plain-text body carries.</summary>
    public const string TextContentType = "text/plain; charset=utf-8";

    /// <summary>The content type a form body carries. The SDK derives it from the fields on the wire; this names it for what the writer reads and what <c>curl</c> copy reproduces.</summary>
    public const string FormContentType = "application/x-www-form-urlencoded";

    /// <summary>The content type a multipart body carries on the wire. The SDK writes the boundary parameter and its own part specific content types; this names it for the header row and for <c>curl</c>.</summary>
    public const string MultipartContentType = "multipart/form-data";

    /// <summary>The content type a binary body is sent as when the writer named none.</summary>
    public const string BinaryContentType = "application/octet-stream";

    /// <summary>The content type an XML body carries.</summary>
    public const string XmlContentType = "application/xml; charset=utf-8";

    public static RequestBody None { get; } = new() { Kind = RequestBodyKind.None };

    private RequestBody() { }

    public RequestBodyKind Kind { get; private init; }

    /// <summary>The JSON, text, or XML body, or the query of a GraphQL body.</summary>
    public string Text { get; private init; } = string.Empty;

    /// <summary>The variables of a GraphQL body, empty when the body carries none.</summary>
    public string Variables { get; private init; } = string.Empty;

    /// <summary>The fields of a form body, in the order the writer listed them.</summary>
    public IReadOnlyList<KeyValueEntry> Fields { get; private init; } = [];

    /// <summary>The parts of a multipart body, in the order the writer listed them.</summary>
    public IReadOnlyList<MultipartPart> Parts { get; private init; } = [];

    /// <summary>The file a binary body is streamed from, empty when the body carries none.</summary>
    public string Path { get; private init; } = string.Empty;

    /// <summary>The type a binary body declares, empty when the writer named none.</summary>
    public string ContentType { get; private init; } = string.Empty;

    /// <summary>
    /// The content type the SDK derives from this body when a writer's <c>Content-Type</c> header row
    /// does not name one; <see langword="null"/> where the SDK derives nothing, as for a multipart body,
    /// whose boundary never exists until its composite is written (<see cref="ComputesContentType"/>).
    /// </summary>
    public string? ImpliedContentType => Kind switch
    {
        RequestBodyKind.Json or RequestBodyKind.GraphQl => JsonContentType,
        RequestBodyKind.Xml => XmlContentType,
        RequestBodyKind.Text => TextContentType,
        RequestBodyKind.Form => FormContentType,
        RequestBodyKind.Binary => ContentType,
        _ => null,
    };

    /// <summary>
    /// Whether the SDK writes <c>Content-Type</c> itself, with its boundary parameter, which is why a
    /// multipart body's type can never be a header row the send has to add itself.
    /// </summary>
    public bool ComputesContentType => Kind == RequestBodyKind.Multipart;

    /// <summary>The parts the send will write: those that count, in order.</summary>
    public IReadOnlyList<MultipartPart> SentParts
    {
        // The list is rebuilt on every read, so each access filters Parts again. The result is a
        // new snapshot rather than a live view.
        get
        {
            var sent = new List<MultipartPart>();
            sent.AddRange(Parts.Where(each => each.Counts));
            return new Reading<MultipartPart>(sent);
        }
    }

    /// <summary>
    /// The files the body streams from, each once, in the order they are reached: a binary body is
    /// one, a multipart body is as many as it has file parts.
    /// </summary>
    public IReadOnlyList<string> Files
    {
        get
        {
            switch (Kind)
            {
                // This draws from SentParts, so a file part that does not count is never listed
                // and never streamed.
                case RequestBodyKind.Multipart:
                    var reached = new List<string>();
                    // Distinct is ordinal and keeps the first occurrence. Two parts naming "a.bin"
                    // list it once, but "a.bin" and "A.bin" stay two entries.
                    reached.AddRange(SentParts
                        .Where(part => part.HasFile)
                        .Select(part => part.Value)
                        .Distinct(StringComparer.Ordinal));
                    return new Reading<string>(reached);
                // A binary body whose path is still empty lists no file and falls through to the
                // empty list.
                case RequestBodyKind.Binary when Path.Length > 0:
                    return new One<string>(Path);
                default:
                    return [];
            }
        }
    }

    /// <summary>The pairs a form body sends: the fields the writer enabled, exactly as the decoded table holds them, with no escaping applied here.</summary>
    public IReadOnlyList<KeyValuePair<string, string>> SentFields
    {
        get
        {
            var sent = new List<KeyValuePair<string, string>>();
            // Disabled rows are dropped, but duplicate names are kept in order. Two enabled "tag"
            // rows send two pairs.
            sent.AddRange(Fields.Where(each => each.Counts).Select(each => new KeyValuePair<string, string>(each.Name, each.Value)));
            return new Reading<KeyValuePair<string, string>>(sent);
        }
    }

    /// <summary>
    /// Whether the body outgrows what the application sends: the UTF-8 bytes of the text and the
    /// variables together.
    /// </summary>
    public bool TooLarge
        => (long)Encoding.UTF8.GetByteCount(Text) + Encoding.UTF8.GetByteCount(Variables) > MaximumTextBytes;

    /// <summary>
    /// The problem with the variables, naming where they stopped parsing, or
    /// <see langword="null"/> when they parse — and always when the body is not a GraphQL body,
    /// which carries no variables to be wrong. The same finding <see cref="SentText"/> throws on,
    /// handed to the view so it shows what is about to fail before the writer presses send.
    /// </summary>
    public Error? VariablesError
        => Kind == RequestBodyKind.GraphQl && JsonText.BreakOf(Variables) is var (line, column)
           ? SendingErrors.InvalidGraphQlVariables(line, column)
           : null;

    /// <summary>What the send puts in the request body.</summary>
    public string SentText => Kind switch
    {
        RequestBodyKind.Json or RequestBodyKind.Text or RequestBodyKind.Xml => Text,
        RequestBodyKind.GraphQl => GraphQlText(),
        _ => string.Empty,
    };

    public static RequestBody Json(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        // The text is stored unparsed, so invalid JSON still builds a body and is sent exactly as
        // typed.
        return new() { Kind = RequestBodyKind.Json, Text = text };
    }

    public static RequestBody PlainText(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        return new() { Kind = RequestBodyKind.Text, Text = text };
    }

    /// <summary>A form body from the fields the writer listed, in order.</summary>
    public static RequestBody Form(IEnumerable<KeyValueEntry> fields)
    {
        ArgumentNullException.ThrowIfNull(fields);
        // ToList copies the fields once, so later changes to the caller's collection do not reach
        // this body.
        return new RequestBody { Kind = RequestBodyKind.Form, Fields = new Reading<KeyValueEntry>(fields.ToList()) };
    }

    /// <summary>A multipart body from the parts the writer listed, in order.</summary>
    public static RequestBody Multipart(IEnumerable<MultipartPart> parts)
    {
        ArgumentNullException.ThrowIfNull(parts);
        return new RequestBody { Kind = RequestBodyKind.Multipart, Parts = new Reading<MultipartPart>(parts.ToList()) };
    }

    /// <summary>A binary body streamed from a file, under the type the writer named (an absent type is <see cref="BinaryContentType"/>).</summary>
    public static RequestBody Binary(string path, string contentType)
    {
        // contentType has no null check because IsNullOrWhiteSpace below treats null, "" and "  "
        // alike as application/octet-stream.
        ArgumentNullException.ThrowIfNull(path);
        return new RequestBody
        {
            Kind = RequestBodyKind.Binary,
            Path = path,
            ContentType = string.IsNullOrWhiteSpace(contentType) ? BinaryContentType : contentType,
        };
    }

    public static RequestBody GraphQl(string query, string variables)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(variables);
        // Variables may be empty. GraphQlText then omits the "variables" key rather than writing
        // null or {}.
        return new() { Kind = RequestBodyKind.GraphQl, Text = query, Variables = variables };
    }

    public static RequestBody Xml(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        return new() { Kind = RequestBodyKind.Xml, Text = text };
    }

    /// <summary>
    /// Fields and Parts compare in order. The same rows listed in a different order make a
    /// different body, which matches how they are sent.
    /// </summary>
    public bool Equals(RequestBody? other)
        => other is not null
           && Kind == other.Kind
           && string.Equals(Text, other.Text, StringComparison.Ordinal)
           && string.Equals(Variables, other.Variables, StringComparison.Ordinal)
           && Fields.SequenceEqual(other.Fields)
           && Parts.SequenceEqual(other.Parts)
           && string.Equals(Path, other.Path, StringComparison.Ordinal)
           && string.Equals(ContentType, other.ContentType, StringComparison.Ordinal);

    public override int GetHashCode()
    {
        var hash = default(HashCode);
        hash.Add(Kind);
        hash.Add(Text, StringComparer.Ordinal);
        hash.Add(Variables, StringComparer.Ordinal);
        foreach (var field in Fields)
        {
            // Elements are hashed in sequence order to match SequenceEqual in Equals.
            hash.Add(field);
        }

        foreach (var part in Parts)
        {
            hash.Add(part);
        }

        hash.Add(Path, StringComparer.Ordinal);
        hash.Add(ContentType, StringComparer.Ordinal);
        return hash.ToHashCode();
    }

    /// <summary>{"query": ..., "variables": {...}} as the GraphQL-over-HTTP convention sends it. The query is never rewritten; the variables are parsed rather than spliced, so they cannot smuggle a second top-level key into the payload.</summary>
    private string GraphQlText()
    {
        // Validation runs before any output is written, so a bad variables string throws instead
        // of producing a partial payload.
        if (VariablesError is { } error)
        {
            // The view shows this before the writer sends, so what throws here is a
            // caller that skipped it.
            throw new InvalidOperationException(error.Message);
        }

        using var output = new MemoryStream();
        using (var writer = new Utf8JsonWriter(output, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
        {
            writer.WriteStartObject();
            writer.WriteString("query", Text);
            // Whitespace-only variables are skipped here because JsonDocument.Parse would throw on
            // them.
            if (!string.IsNullOrWhiteSpace(Variables))
            {
                // Parse rejects trailing content, comments and trailing commas under its default
                // options, so "{}{}" cannot add a second value.
                using var variables = JsonDocument.Parse(Variables);
                writer.WritePropertyName("variables");
                // WriteTo re-serializes the parsed value, so the writer's spacing and line breaks
                // inside the variables are not kept.
                variables.RootElement.WriteTo(writer);
            }

            writer.WriteEndObject();
        }

        // GetBuffer can be longer than the data written, so only Length bytes are decoded. This
        // avoids the copy ToArray would make.
        return Encoding.UTF8.GetString(output.GetBuffer(), 0, (int)output.Length);
    }
}
