using System.Buffers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using SylaZa.Application.Transfer;
using SylaZa.Contracts.Transfer;
using Microsoft.OpenApi;
using Microsoft.OpenApi.Reader;

namespace SylaZa.Infrastructure.Transfer;

/// <summary>
/// Obtains the documents an OpenAPI description references. Each one is handed to the reader as a
/// working document whose components hold only the parts its referrers address. Those parts sit
/// under the section their use implies and under a name derived from their pointer, and references
/// are rewritten to match. The location each reference originally declared is remembered for
/// <c>Written</c>.
/// </summary>
internal sealed class OpenApiReferenceLoader(ReferencedDocuments documents,
    OpenApiReaderSettings settings, string version) : IStreamLoader
{
    private const string Schemas = "schemas";

    private readonly Dictionary<string, List<(string Kind, string Pointer)>> _asked = new(StringComparer.Ordinal);
    private readonly Dictionary<string, JsonObject> _held = new(StringComparer.Ordinal);
    private readonly HashSet<(string Source, string Kind, string Pointer)> _handed = [];
    private readonly Dictionary<(string Source, string Name), string> _written = [];
    private readonly Dictionary<string, string> _addressed = new(StringComparer.Ordinal);

    /// <summary>Holds <paramref name="specification"/>, read from <paramref name="address"/>, and notes
    /// every reference it makes. Returns whether any of them addresses another document.</summary>
    public bool Ask(JsonObject specification, Uri address)
    {
        ArgumentNullException.ThrowIfNull(specification);
        ArgumentNullException.ThrowIfNull(address);
        _held[KeyOf(address)] = specification;
        return Asked(specification, address, local: false, original: true);
    }

    /// <summary>The location <paramref name="reference"/>'s target was originally declared by, when
    /// this loader noted it; otherwise <c>null</c>.</summary>
    public string? Written(BaseOpenApiReference reference)
    {
        ArgumentNullException.ThrowIfNull(reference);
        return reference.ExternalResource is { } source && reference.Id is { } name
            ? _written.GetValueOrDefault((source, name))
            : null;
    }

    public async Task<Stream> LoadAsync(Uri baseUrl, Uri uri, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(baseUrl);
        ArgumentNullException.ThrowIfNull(uri);
        // This is set on every load, so the reader does not fetch the rewritten references on its
        // own.
        settings.LoadExternalRefs = false;

        // A relative address is one such documents declare for themselves, and what distinguishes it
        // from an absolute one is the absence of a scheme — never whether the string contains a
        // colon, which a Windows path does.
        var address = uri.IsAbsoluteUri ? uri
            : Uri.TryCreate(baseUrl, uri, out var resolved) ? resolved : uri;

        if (!address.IsAbsoluteUri)
        {
            await documents.ReadAsync(address, uri.OriginalString, cancellationToken).ConfigureAwait(false);
            // A relative address that cannot be resolved is still handed to ReadAsync. The reader
            // then gets an empty but valid document so the import can go on.
            return Written(Empty());
        }

        var key = KeyOf(address);
        settings.BaseUrl = new Uri(key);

        // The specification itself, and any document fetched earlier, is answered from memory
        // rather than read again.
        if (_held.TryGetValue(key, out var held))
        {
            return Written(Held(held, address, key));
        }

        // The location as the referring document first declared it, where one was noted.
        var content = await documents.ReadAsync(
            address, _addressed.GetValueOrDefault(key), cancellationToken).ConfigureAwait(false);
        if (content is null)
        {
            return Written(Empty());
        }

        // Content that parses to an array or a scalar cannot serve as a document and is reported
        // as such.
        if (Parsed(content) is not JsonObject document)
        {
            documents.Reject(address, ReferencedDocumentRefusalReason.NotADocument);
            return Written(Empty());
        }

        // Noting this document's own references before holding it lets Held below include the
        // parts that internal references in the same document address. If the order were reversed,
        // those parts would be left out of this first working document.
        Asked(document, address, local: true, original: false);
        _held[key] = document;
        return Written(Held(document, address, key));
    }

    /// <summary>The document in <paramref name="content"/>, read as JSON and, failing that, as YAML;
    /// <c>null</c> when neither yields one.</summary>
    public static JsonNode? Parsed(ReadOnlySpan<byte> content)
    {
        try
        {
            // The depth limit of 128 applies to both the JSON and the YAML route.
            return JsonNode.Parse(content, new JsonNodeOptions(), new JsonDocumentOptions { MaxDepth = 128 });
        }
        catch (JsonException)
        {
        }

        // YAML is only tried after JSON parsing has failed.
        using var yaml = InsomniaYaml.Read(Encoding.UTF8.GetString(content));
        return yaml?.RootElement.GetRawText() is { } text
            ? JsonNode.Parse(text, new JsonNodeOptions(), new JsonDocumentOptions { MaxDepth = 128 })
            : null;
    }

    /// <summary>Notes every reference <paramref name="node"/> makes, and renames the locations within
    /// it to the names the working documents give them.</summary>
    private bool Asked(JsonNode node, Uri address, bool local, bool original)
    {
        var external = false;
        Visit(node, null, null, listed: false);
        return external;

        void Visit(JsonNode? current, string? key, string? above, bool listed)
        {
            // The walk descends into every property except "$ref". A rewritten reference is
            // therefore never visited a second time.
            if (current is JsonObject map)
            {
                if (map["$ref"] is JsonValue addressed && addressed.GetValueKind() == JsonValueKind.String
                    && addressed.GetValue<string>() is { Length: > 0 } location)
                {
                    var cut = location.IndexOf('#', StringComparison.Ordinal);
                    // Without a '#', the pointer is empty and the reference addresses the whole
                    // target document.
                    var pointer = cut < 0 ? string.Empty : location[(cut + 1)..];
                    if (cut == 0)
                    {
                        if (local)
                        {
                            Note(KeyOf(address), KindOf(key, above, listed), pointer);
                            // Internal references are rewritten to the derived name so they agree
                            // with the names Held gives the parts it copies.
                            map["$ref"] = "#/" + NameOf(pointer);
                        }
                    }
                    else if (Uri.TryCreate(address, cut < 0 ? location : location[..cut], out var source))
                    {
                        external = true;
                        var target = KeyOf(source);
                        Note(target, KindOf(key, above, listed), pointer);

                        // The first noting wins. When the reference comes from the specification,
                        // the declared string is kept as written. When it comes from a fetched
                        // document, the target's absolute key plus the original fragment is kept
                        // instead, because a relative form would only make sense against that
                        // fetched document.
                        _written.TryAdd((target, NameOf(pointer)),
                            original ? location : cut < 0 ? target : target + location[cut..]);

                        if (original)
                        {
                            // This remembers how the specification first named the document,
                            // without its fragment. LoadAsync passes that name on when it reads
                            // the document.
                            _addressed.TryAdd(target, cut < 0 ? location : location[..cut]);
                        }

                        map["$ref"] = target + "#/" + NameOf(pointer);
                    }
                }

                foreach (var (name, child) in map)
                {
                    if (child is not null && name != "$ref")
                    {
                        Visit(child, name, key, listed: false);
                    }
                }
                return;
            }

            if (current is JsonArray sequence)
            {
                foreach (var child in sequence)
                {
                    if (child is not null)
                    {
                        Visit(child, key, above, listed: true);
                    }
                }
            }
        }
    }

    private static string KindOf(string? key, string? above, bool listed)
    {
        // The kind comes from where the reference sits. A list item under "parameters" gives
        // "parameters", and an entry directly inside a "responses" map gives "responses". Anything
        // not matched is treated as a schema.
        return (key, above, listed) switch
        {
            ("parameters", _, true) or (_, "parameters", false) => "parameters",
            ("requestBody", _, false) or (_, "requestBodies", false) => "requestBodies",
            (_, "responses", false) => "responses",
            (_, "headers", false) => "headers",
            (_, "examples", false) => "examples",
            (_, "pathItems", false) or (_, "paths", false) => "pathItems",
            _ => Schemas,
        };
    }

    private void Note(string document, string kind, string pointer)
    {
        if (!_asked.TryGetValue(document, out var offered))
        {
            _asked[document] = offered = [];
        }
        if (!offered.Contains((kind, pointer)))
        {
            offered.Add((kind, pointer));
        }
    }

    /// <summary>A working document holding what its referrers address of <paramref name="document"/>.</summary>
    private JsonObject Held(JsonObject document, Uri address, string key)
    {
        var registry = new JsonObject();
        foreach (var (kind, pointer) in _asked.GetValueOrDefault(key) ?? [])
        {
            // Each (document, kind, pointer) is copied only once across all loads. A later load of
            // the same document therefore carries only parts that no earlier working document has
            // carried.
            if (!_handed.Add((key, kind, pointer)))
            {
                continue;
            }

            var located = Located(document, pointer);
            if (located is null)
            {
                // An unresolved pointer is reported and left out, and the other parts are still
                // delivered.
                documents.Missing(address, pointer);
                continue;
            }

            if (registry[kind] as JsonObject is not { } named)
            {
                registry[kind] = named = new JsonObject();
            }
            named[NameOf(pointer)] = located.DeepClone();
        }

        var working = Empty();
        working["components"] = registry;
        // OpenAPI 3.0 has no components.pathItems: a working document holding path items is read as 3.1, which has.
        if (registry["pathItems"] is not null)
        {
            working["openapi"] = "3.1.1";
        }
        return working;
    }

    /// <summary>The construct at a JSON pointer, whose segments are keys of objects or indexes of
    /// arrays.</summary>
    private static JsonNode? Located(JsonNode document, string pointer)
    {
        var current = document;
        // Empty segments are dropped, so an empty pointer, or a bare "#", locates the whole
        // document.
        foreach (var encoded in pointer.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            // Percent-decoding comes first, then "~1", then "~0". Doing "~0" last means "~01"
            // decodes to "~1" and not to "/".
            var segment = Uri.UnescapeDataString(encoded)
                .Replace("~1", "/", StringComparison.Ordinal)
                .Replace("~0", "~", StringComparison.Ordinal);

            current = current switch
            {
                JsonObject map => map[segment],
                JsonArray sequence when int.TryParse(segment, out var index) && index >= 0
                    && index < sequence.Count => sequence[index],
                _ => null,
            };

            if (current is null)
            {
                return null;
            }
        }

        return current;
    }

    /// <summary>A component name derived from a pointer, made of ASCII letters, digits and
    /// underscores only.</summary>
    private static string NameOf(string pointer)
    {
        // Every character other than an ASCII letter or digit is escaped, and that includes the
        // underscore itself. This keeps distinct pointers on distinct names. For example,
        // "/components/schemas/Pet" becomes "ref_002fcomponents_002fschemas_002fPet", because '/'
        // is 0x2f.
        var name = new StringBuilder("ref", pointer.Length + 3);
        foreach (var character in pointer)
        {
            if (char.IsAsciiLetterOrDigit(character))
            {
                name.Append(character);
            }
            else
            {
                name.Append('_').Append(((int)character).ToString("x4", System.Globalization.CultureInfo.InvariantCulture));
            }
        }
        return name.ToString();
    }

    /// <summary>
    /// These are the minimum fields a document of the given version needs in order to be read.
    /// </summary>
    private JsonObject Empty() => new()
    {
        ["openapi"] = version,
        ["info"] = new JsonObject { ["title"] = string.Empty, ["version"] = string.Empty },
        ["paths"] = new JsonObject(),
    };

    /// <summary>
    /// Dropping the fragment makes every pointer into the same document share one key.
    /// </summary>
    private static string KeyOf(Uri address) => new UriBuilder(address) { Fragment = string.Empty }.Uri.AbsoluteUri;

    private static MemoryStream Written(JsonObject document)
    {
        var stream = new MemoryStream();
        // Disposing the writer flushes it before the stream is rewound.
        using (var writer = new Utf8JsonWriter(stream))
        {
            document.WriteTo(writer);
        }
        stream.Position = 0;
        return stream;
    }
}
