using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.OpenApi;
using Microsoft.OpenApi.Reader;
using SylaZa.Application.Transfer;
using SylaZa.Contracts.Assertions;
using SylaZa.Contracts.Environments;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Transfer;
using SylaZa.Domain.Transfer;

namespace SylaZa.Infrastructure.Transfer;

/// <summary>
/// Reads an OpenAPI document — JSON or YAML — into the Renromex collection shape.
///
/// Tags become folders, operations become requests, servers become environments. Path items
/// that do not resolve and TRACE operations are skipped and named in
/// <see cref="ImportedCollection.SkippedOperations" /> rather than dropped silently.
/// </summary>
public sealed partial class OpenApiCollectionReader : ICollectionFileReader
{
    public const string BaseUrl = "baseUrl";

    private static readonly OpenApiReaderSettings Settings = Configured();

    public ImportedCollection? Read(CollectionFileContent content)
    {
        System.ArgumentNullException.ThrowIfNull(content);

        // Empty input yields null rather than an empty collection, the same as an unreadable
        // document.
        if (content.Bytes.IsEmpty) return null;

        OpenApiDocument? document;
        OpenApiSpecVersion version;

        try
        {
            using var stream = Unwritable(content.Bytes);
            var result = OpenApiDocument.Load(stream, format: null, Settings);

            document = result.Document;
            // With no version in the diagnostic, the format falls back to OpenAPI 3.0.
            version = result.Diagnostic?.SpecificationVersion ?? OpenApiSpecVersion.OpenApi3_0;
        }
        catch (OpenApiException) { return null; }
        catch (OpenApiUnsupportedSpecVersionException) { return null; }
        catch (JsonException) { return null; }
        catch (FormatException) { return null; }
        catch (InvalidOperationException) { return null; }
        catch (ArgumentException) { return null; }
        catch (NotSupportedException) { return null; }
        catch (SharpYaml.YamlException) { return null; }

        // A document that loads but comes back null also yields null, so every failure to read
        // looks the same to the caller.
        return document is null
            ? null
            : Collection(document, version, new Unresolved(content));
    }

    public ImportedCollection? Read(ReadOnlyMemory<byte> content)
    {
        // The wrapper is disposed once Read returns, so nothing it holds must outlive this call.
        using var file = new CollectionFileContent(content);

        return Read(file);
    }

    /// <summary>
    /// Reads a document whose references may point at other documents: those are loaded through
    /// <see cref="OpenApiReferenceLoader"/>, and a document that points elsewhere and that the
    /// loader takes up is written out as JSON and read back as such.
    /// </summary>
    public async Task<ImportedCollection?> ReadAsync(
        CollectionFileContent content,
        ReferencedDocuments documents,
        CancellationToken cancellationToken)
    {
        System.ArgumentNullException.ThrowIfNull(content);
        System.ArgumentNullException.ThrowIfNull(documents);

        if (content.Bytes.IsEmpty) return null;

        var settings = new OpenApiReaderSettings
        {
            LoadExternalRefs = true,
            BaseUrl = documents.Location
        };

        settings.AddYamlReader();

        var loader = new OpenApiReferenceLoader(
            documents,
            settings,
            IsThreeOne(content) ? "3.1.1" : "3.0.4");

        settings.CustomExternalLoader = loader;

        // Only a document with at least one reference not starting with '#' is parsed and offered
        // to the loader. A document with only local references loads straight from its bytes.
        var parsed = PointsElsewhere(content) ? OpenApiReferenceLoader.Parsed(content.Bytes.Span) : null;
        var specification = parsed as JsonObject;
        // When the loader takes the document, the parsed tree, possibly rewritten by Ask, is
        // serialised to JSON and loaded with format "json", so YAML input is read as JSON from
        // then on. A tree that is not a JSON object is never offered.
        var spelled = specification is not null && loader.Ask(specification, documents.Location);

        OpenApiDocument? document;
        OpenApiSpecVersion version;

        try
        {
            // A disposed stream is no longer needed once LoadAsync has produced the document, so
            // it is released here in both branches.
            await using var stream = spelled ? Written(parsed!) : Unwritable(content.Bytes);

            var result = await OpenApiDocument.LoadAsync(
                stream,
                format: spelled ? "json" : null,
                settings,
                cancellationToken).ConfigureAwait(false);

            document = result.Document;
            version = result.Diagnostic?.SpecificationVersion ?? OpenApiSpecVersion.OpenApi3_0;
        }
        catch (OpenApiException) { return null; }
        catch (OpenApiUnsupportedSpecVersionException) { return null; }
        catch (JsonException) { return null; }
        catch (FormatException) { return null; }
        catch (InvalidOperationException) { return null; }
        catch (ArgumentException) { return null; }
        catch (NotSupportedException) { return null; }
        catch (SharpYaml.YamlException) { return null; }

        return document is null
            ? null
            : Collection(document, version, new Unresolved(content, loader.Written));
    }

    /// <summary>
    /// Wraps the bytes in a read-only stream, copying them only when they are not backed by an
    /// array.
    /// </summary>
    private static MemoryStream Unwritable(ReadOnlyMemory<byte> content) =>
        MemoryMarshal.TryGetArray(content, out var bytes)
            ? new(bytes.Array!, bytes.Offset, bytes.Count, writable: false)
            : new(content.ToArray(), writable: false);

    /// <summary>
    /// Writes the document out as JSON, which the caller reads back with <c>format: json</c>.
    /// </summary>
    private static MemoryStream Written(JsonNode specification)
    {
        var stream = new MemoryStream();

        using (var writer = new Utf8JsonWriter(stream))
            specification.WriteTo(writer);

        // The writer leaves the position at the end, so it is rewound for the reader to start from
        // byte zero.
        stream.Position = 0;

        return stream;
    }

    /// <summary>
    /// Binary version detection: the JSON branch reads only the root <c>openapi</c> value so deep
    /// <c>examples</c> strings cannot match; the regex is confined to the YAML fallback,
    /// the one branch where there is no parsed tree to inspect.
    /// </summary>
    private static bool IsThreeOne(CollectionFileContent content)
    {
        if (content.Json is not { } document)
            return AThreeOne().IsMatch(System.Text.Encoding.UTF8.GetString(content.Bytes.Span));

        return document.RootElement is { ValueKind: JsonValueKind.Object } root
            && root.TryGetProperty("openapi", out var version)
            && version.ValueKind == JsonValueKind.String
            && version.GetString() is { } written
            && written.StartsWith("3.1", System.StringComparison.Ordinal);
    }

    private static bool PointsElsewhere(CollectionFileContent content) =>
        content.Json is { } document
            ? References(document.RootElement).Any(reference => !reference.StartsWith('#'))
            : AReference().Matches(System.Text.Encoding.UTF8.GetString(content.Bytes.Span))
                          .Any(match => !match.Groups[1].Value.StartsWith('#'));

    private static IEnumerable<string> References(JsonElement root)
    {
        var pending = new Stack<JsonElement>();

        pending.Push(root);

        while (pending.TryPop(out var element))
        {
            if (element.ValueKind == JsonValueKind.Object)
            {
                // Child containers are gathered first and pushed after the loop. This lets the
                // $ref values of an object be yielded before anything nested inside it.
                var inside = new List<JsonElement>();

                foreach (var property in element.EnumerateObject())
                {
                    // Only a string-valued "$ref" counts. A "$ref" whose value is an object or
                    // array is descended into like any other property.
                    if (property.NameEquals("$ref") && property.Value.ValueKind == JsonValueKind.String)
                        yield return property.Value.GetString()!;
                    else if (property.Value.ValueKind is JsonValueKind.Object or JsonValueKind.Array)
                        inside.Add(property.Value);
                }

                // Children are pushed in reverse so that they pop in document order. References
                // therefore come out depth-first, in the order they appear in the file, which
                // decides which spelling Written picks first.
                for (var i = inside.Count - 1; i >= 0; i--)
                    pending.Push(inside[i]);
            }
            else if (element.ValueKind == JsonValueKind.Array)
            {
                var items = element.EnumerateArray()
                    .Where(item => item.ValueKind is JsonValueKind.Object or JsonValueKind.Array)
                    .ToList();

                for (var i = items.Count - 1; i >= 0; i--)
                    pending.Push(items[i]);
            }
        }
    }

    private static OpenApiReaderSettings Configured()
    {
        var settings = new OpenApiReaderSettings { LoadExternalRefs = false };

        settings.AddYamlReader();

        return settings;
    }

    private static ImportedCollection Collection(
        OpenApiDocument document,
        OpenApiSpecVersion version,
        Unresolved unresolved)
    {
        var servers = (document.Servers ?? [])
            .Select(Address)
            .ToList();

        var skipped = new List<string>();
        var items = new List<CollectionFileItem>();
        var folders = new Dictionary<string, List<CollectionFileItem>>(StringComparer.Ordinal);

        // Skipped entries keep path order. An unresolved path item is reported by its path alone,
        // and a TRACE operation as "TRACE /path".
        foreach (var (path, item) in document.Paths ?? new OpenApiPaths())
        {
            if (item is OpenApiPathItemReference { Target: null })
            {
                skipped.Add(path);
                continue;
            }

            foreach (var (method, operation) in item.Operations ?? [])
            {
                if (method == HttpMethod.Trace)
                {
                    skipped.Add($"{method.Method} {path}");
                    continue;
                }

                var request = new CollectionFileRequest
                {
                    Request = Request(document, path, item, method, operation, unresolved),
                    Operation = SpecifiedOperation.KeyOf(operation.OperationId, method.Method, path)
                };

                // The specification nests operations under tags; renromex keeps operations in
                // folders. A tagged operation goes into a folder of the same name - created on
                // first use and shared with every operation after - and the rest stay directly
                // in the collection.
                var tag = operation.Tags?.FirstOrDefault()?.Name;

                if (tag is not { Length: > 0 })
                {
                    items.Add(request);

                    continue;
                }

                if (!folders.TryGetValue(tag, out var members))
                {
                    // The folder object goes into items at the tag's first use, and later members
                    // are added to the same list. The folder therefore sits where its first
                    // operation appeared.
                    folders[tag] = members = [];

                    items.Add(new CollectionFileFolder
                    {
                        Id = System.Guid.Empty,
                        Name = tag,
                        Settings = ScopeSettingsDraft.None with { Auth = AuthDraft.Inherit },
                        Items = members
                    });
                }

                members.Add(request);
            }
        }

        return new ImportedCollection
        {
            Format = version switch
            {
                OpenApiSpecVersion.OpenApi2_0 => CollectionImportFormat.Swagger20,
                OpenApiSpecVersion.OpenApi3_0 => CollectionImportFormat.OpenApi30,
                _ => CollectionImportFormat.OpenApi31
            },
            Collection = new CollectionFile
            {
                Id = System.Guid.Empty,
                Name = document.Info?.Title ?? string.Empty,
                Settings = new ScopeSettingsDraft
                {
                    // Every request defers its base to the collection; the first server is the
                    // one the collection runs against, the rest become environments.
                    Variables = [new VariableDraft { Name = BaseUrl, Value = servers.Count > 0 ? servers[0].Item1 : string.Empty }],
                    Auth = OpenApiAuthReader.OfTheCollection(document)
                },
                Items = items
            },
            Environments = [.. servers.Skip(1).Select(server => new EnvironmentFile
            {
                Name = server.Item2,
                Variables = [new EnvironmentFileVariable { Key = BaseUrl, Value = server.Item1 }]
            })],
            UnresolvedReferences = unresolved.Listed,
            SkippedOperations = skipped
        };
    }

    /// <summary>
    /// A server's URL with each of its variables replaced by the variable's default, and the name
    /// it goes by: its description, or the URL when it has none.
    /// </summary>
    private static (string, string) Address(OpenApiServer server)
    {
        var url = AVariable().Replace(
            server.Url ?? string.Empty,
            match => server.Variables?.TryGetValue(match.Groups[1].Value, out var variable) == true
                     && variable.Default is not null
                ? variable.Default
                : match.Value);

        // Item1 is the URL and Item2 the display name. A server with an empty description is named
        // after its URL.
        return (url, server.Description is { Length: > 0 } description ? description : url);
    }

    private static SavedRequest Request(
        OpenApiDocument document,
        string path,
        IOpenApiPathItem item,
        HttpMethod method,
        OpenApiOperation operation,
        Unresolved unresolved)
    {
        var parameters = Parameters(item, operation, unresolved);

        var (body, schema) = Body(operation.RequestBody, unresolved);

        return new SavedRequest
        {
            Id = System.Guid.Empty,
            Name = operation.Summary is { Length: > 0 } summary
                ? summary
                : operation.OperationId is { Length: > 0 } id
                    ? id
                    : $"{method.Method} {path}",
            Method = SylaZa.Contracts.Requests.RequestMethod.Known
                .FirstOrDefault(known => string.Equals(known.Name, method.Method, System.StringComparison.OrdinalIgnoreCase))
                ?? new SylaZa.Contracts.Requests.RequestMethod { Name = method.Method.ToUpperInvariant() },
            Url = "{{baseUrl}}" + APathParameter().Replace(path, match => $":{match.Groups[1].Value}"),
            Parameters = Rows(parameters, ParameterLocation.Query),
            Headers = Rows(parameters, ParameterLocation.Header),
            Body = body,
            Auth = OpenApiAuthReader.OfTheOperation(operation, document),
            Assertions = Assertions(operation),
            // A path-item parameter too, or a templated path would send its placeholders raw.
            PathValues = System.Linq.Enumerable.Select(
                System.Linq.Enumerable.Distinct(
                    from match in APathParameter().Matches(path) select match.Groups[1].Value,
                    System.StringComparer.Ordinal),
                name => new PathParameterValue
                {
                    Name = name,
                    Value = parameters.FirstOrDefault(parameter =>
                            parameter.In == ParameterLocation.Path && parameter.Name == name) is { } value
                        ? OpenApiSchemas.Text(ValueOf(value))
                        : string.Empty
                }).ToList(),
            BodySchema = schema
        };
    }

    /// <summary>
    /// Parameters reach an operation from two places — its own list and one shared by every
    /// operation on the path. An operation's own entry for a name and location wins over the
    /// same name and location from the path item.
    /// </summary>
    private static List<IOpenApiParameter> Parameters(
        IOpenApiPathItem item,
        OpenApiOperation operation,
        Unresolved unresolved)
    {
        // Unresolved parameter references are listed as they are filtered, so they are left out of
        // the request.
        var own = (operation.Parameters ?? []).Where(unresolved.Resolves).ToList();

        return [
            .. (item.Parameters ?? []).Where(unresolved.Resolves).Where(
                parameter => !own.Any(mine => mine.Name == parameter.Name && mine.In == parameter.In)),
            .. own
        ];
    }

    private static IReadOnlyList<RequestRow> Rows(
        IEnumerable<IOpenApiParameter> parameters,
        ParameterLocation location) =>
        [.. parameters
            .Where(parameter => parameter.In == location && parameter.Name is { Length: > 0 } name)
            .Select(parameter => new RequestRow
            {
                Name = parameter.Name,
                Value = OpenApiSchemas.Text(ValueOf(parameter)),
                Enabled = parameter.Required,
                Description = parameter.Description ?? string.Empty
            })];

    /// <summary>
    /// An inline example wins over the first named example, which wins over a schema-generated one.
    /// Object and array schemas get no generated value, since a single row cannot hold them.
    /// </summary>
    private static JsonNode? ValueOf(IOpenApiParameter parameter) =>
        parameter.Example
        ?? parameter.Examples?.Values.FirstOrDefault()?.Value
        ?? (parameter.Schema is { } schema
           and not ({ Type: JsonSchemaType.Object or JsonSchemaType.Array })
                ? OpenApiSchemas.Example(schema)
                : null);

    /// <summary>
    /// The body is taken from the first JSON media type the operation defines, or else from the
    /// first media type: a request body that will not take structured form rides as text or as
    /// binary of its declared type. Only a JSON body carries its schema along.
    /// </summary>
    private static (BodyDraft Body, string? Schema) Body(IOpenApiRequestBody? requested, Unresolved unresolved)
    {
        // A body that does not resolve is listed and left out.
        if (requested is OpenApiRequestBodyReference { Target: null } reference)
        {
            unresolved.Add(reference.Reference);

            return (BodyDraft.None, null);
        }

        if (requested?.Content is not { Count: > 0 } content)
            return (BodyDraft.None, null);

        // One request sends one body, and alternatives are normal here: a generated document
        // commonly offers JSON alongside a form encoding or a file, and taking them in document
        // order would import the form despite the JSON sitting right beside it. Only when there
        // is no JSON does the first alternative win.
        var (type, media) = content.FirstOrDefault(each => IsJson(each.Key)).Value is null
            ? content.First()
            : content.First(each => IsJson(each.Key));

        // A body whose schema does not resolve is left out entirely, rather than sent with a
        // guessed shape.
        if (OpenApiSchemas.Unresolved(media.Schema, unresolved.Listed, unresolved.Written))
            return (BodyDraft.None, null);

        // The examples are cloned, so the draft does not share nodes with the document tree.
        var example = media.Example?.DeepClone()
            ?? media.Examples?.Values.FirstOrDefault()?.Value?.DeepClone()
            ?? OpenApiSchemas.Example(media.Schema);

        var kind = type.ToLowerInvariant();

        if (IsJson(kind))
            return (
                new BodyDraft { Type = BodyType.Json, Json = OpenApiSchemas.Json(example) },
                media.Schema is { } schema ? OpenApiSchemas.Embedded(schema) : null);

        if (kind.Contains("xml", System.StringComparison.Ordinal))
            return (
                // Only a scalar example is written out as XML text.
                new BodyDraft { Type = BodyType.Xml, Xml = example is JsonValue ? OpenApiSchemas.Text(example) : string.Empty },
                null);

        // A form is flat fields, whatever the document's example spells.
        if (kind.StartsWith("application/x-www-form-urlencoded", System.StringComparison.Ordinal))
            return (
                new BodyDraft { Type = BodyType.Form, Form = Fields(media.Schema, example) },
                null);

        if (kind.StartsWith("multipart/", System.StringComparison.Ordinal))
            return (
                new BodyDraft
                {
                    Type = BodyType.Multipart,
                    Multipart = [.. Fields(media.Schema, example).Select(field => new MultipartRow
                    {
                        Name = field.Name,
                        Value = field.Value,
                        Enabled = true,
                        // A field the schema declares binary is a file; every other field is text.
                        Kind = IsFile(media.Schema, field.Name) ? MultipartRowKind.File : MultipartRowKind.Text,
                        Description = field.Description
                    })]
                },
                null);

        return kind.StartsWith("text/", System.StringComparison.Ordinal)
            ? (new BodyDraft { Type = BodyType.Text, Text = OpenApiSchemas.Text(example) }, null)
            : (new BodyDraft { Type = BodyType.Binary, BinaryContentType = type }, null);
    }

    /// <summary>
    /// A form body's fields, one per schema property, valued from the example object where it
    /// has the property and from the property's own schema otherwise.
    /// </summary>
    private static IReadOnlyList<RequestRow> Fields(IOpenApiSchema? schema, JsonNode? example) =>
    [
        .. (schema?.Properties ?? new Dictionary<string, IOpenApiSchema>()).Select(property => new RequestRow
        {
            Name = property.Key,
            Value = OpenApiSchemas.Text(
                example as JsonObject is { } sample && sample.ContainsKey(property.Key)
                    ? sample[property.Key]
                    : OpenApiSchemas.Example(property.Value)),
            Enabled = true,
            Description = property.Value.Description ?? string.Empty
        })
    ];

    /// <summary>
    /// A file field is one the schema declares binary; the examples say what the field is named,
    /// not what it is, and this is the marker OpenAPI itself defines for the case.
    /// </summary>
    private static bool IsFile(IOpenApiSchema? schema, string name) =>
        schema?.Properties?.TryGetValue(name, out var property) == true && property.Format == "binary";

    /// <summary>
    /// <c>+json</c> is a suffix convention rather than a media type, and what it covers — JSON
    /// Sequences, Patch documents, JSON:API — is a JSON body all the same.
    /// </summary>
    private static bool IsJson(string type) =>
        type.StartsWith("application/json", System.StringComparison.OrdinalIgnoreCase)
        || type.Contains("+json", System.StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// OpenAPI declares a response per status code, and <c>default</c> or an error code says
    /// nothing about which response a request is meant to get. The first explicit 2xx code is
    /// the one imported as an assertion.
    /// </summary>
    private static IReadOnlyList<AssertionDraft> Assertions(OpenApiOperation operation)
    {
        var expected = operation.Responses?.Keys.FirstOrDefault(code =>
            code.Length == 3 && code[0] == '2' && code.All(System.Char.IsAsciiDigit));

        // An operation with no such code gets no assertion.
        return expected is null
            ? System.Array.Empty<AssertionDraft>()
            : [new AssertionDraft
            {
                Enabled = true,
                Subject = SylaZa.Contracts.Assertions.AssertionSubject.Status,
                Selector = string.Empty,
                Comparison = SylaZa.Contracts.Assertions.AssertionComparison.Equals,
                Expected = expected
            }];
    }

    /// <summary>A server variable, written <c>{name}</c>.</summary>
    [GeneratedRegex(@"\{([^{}]+)\}")]
    private static partial Regex AVariable();

    /// <summary>A path parameter, written <c>{name}</c> within one path segment.</summary>
    [GeneratedRegex(@"\{([^{}/]+)\}")]
    private static partial Regex APathParameter();

    /// <summary>YAML fallback for routing only: JSON inputs read the root <c>openapi</c> field.</summary>
    [GeneratedRegex(@"[""']?openapi[""']?\s*:\s*[""']?3\.1")]
    private static partial Regex AThreeOne();

    /// <summary>YAML fallback for <c>$ref</c> values.</summary>
    [GeneratedRegex(@"[""']?\$ref[""']?\s*:\s*[""']?([^""'\s,}\]]+)")]
    private static partial Regex AReference();

    /// <summary>
    /// The references a document could not resolve, each listed once and spelled as the document
    /// wrote it, without any user information in it.
    /// </summary>
    private sealed class Unresolved
    {
        private readonly Func<BaseOpenApiReference, string?> _rewritten;
        /// <summary>
        /// Several written references can share a last segment, for example
        /// "./a.yaml#/components/schemas/Pet" and "#/components/schemas/Pet". So each name keeps
        /// every spelling in document order, and Written picks among them by external resource and
        /// suffix.
        /// </summary>
        private readonly Dictionary<string, List<string>> _writtenByName = new(StringComparer.Ordinal);
        private readonly HashSet<string> _listed = new(StringComparer.Ordinal);

        public List<string> Listed { get; } = [];

        public Unresolved(CollectionFileContent content, Func<BaseOpenApiReference, string?>? rewritten = null)
        {
            // JSON input is walked as a tree, while YAML falls back to the regex over the raw
            // text. The regex can also catch "$ref" text inside strings and examples, and those
            // extra entries are only ever used as candidates.
            var references = content.Json is { } document
                ? References(document.RootElement)
                : AReference().Matches(System.Text.Encoding.UTF8.GetString(content.Bytes.Span))
                              .Select(match => match.Groups[1].Value);

            var seen = new HashSet<string>(StringComparer.Ordinal);

            // seen.Add is false for a repeated spelling, so each distinct spelling is recorded
            // only once per name, in first-seen order.
            foreach (var written in references.Where(seen.Add))
            {
                var name = LastSegment(written);

                if (!_writtenByName.TryGetValue(name, out var all))
                    _writtenByName[name] = all = [];

                all.Add(written);
            }

            _rewritten = rewritten ?? (_ => null);
        }

        public string Written(BaseOpenApiReference reference)
        {
            // A spelling supplied by the reference loader takes precedence over the one recovered
            // from the document's own text.
            var written = _rewritten(reference);

            if (written is null)
            {
                var name = reference.Id;

                // A candidate must start with the reference's external resource, if it has one,
                // and end in "/name" or "#name". With Id "Pet", "#/components/schemas/Pet" matches
                // but "#/components/schemas/BigPet" does not. If nothing matches, the reader's own
                // V3 spelling is used, or the empty string when that is null too.
                written = name is { Length: > 0 } && _writtenByName.TryGetValue(LastSegment(name), out var candidates)
                    ? candidates.FirstOrDefault(candidate =>
                        (reference.ExternalResource is not { Length: > 0 } resource
                         || candidate.StartsWith(resource, StringComparison.Ordinal))
                        && (candidate.EndsWith("/" + name, StringComparison.Ordinal)
                            || candidate.EndsWith("#" + name, StringComparison.Ordinal)))
                    : null;

                written ??= reference.ReferenceV3 ?? string.Empty;
            }

            // User information is removed only from absolute URIs. A relative or fragment
            // reference passes through as written.
            return WithoutUser(written);
        }

        /// <summary>
        /// With no '/' or '#' in the string, LastIndexOfAny returns -1, so the whole string is the
        /// segment.
        /// </summary>
        private static string LastSegment(string written) =>
            written.Substring(written.LastIndexOfAny(['/', '#']) + 1);

        private static string WithoutUser(string written) =>
            Uri.TryCreate(written, UriKind.Absolute, out var uri) && uri.UserInfo.Length > 0
                ? new UriBuilder(uri) { UserName = string.Empty, Password = string.Empty }.Uri.AbsoluteUri
                : written;

        public void Add(BaseOpenApiReference reference)
        {
            var written = Written(reference);

            // Listed keeps first-seen order, and _listed drops a spelling that is already listed,
            // so a reference shared by many operations is reported once.
            if (_listed.Add(written))
                Listed.Add(written);
        }

        public bool Resolves(IOpenApiParameter parameter)
        {
            // Only a reference whose target stayed null counts as unresolved. Inline parameters
            // and resolved references are kept.
            if (parameter is not OpenApiParameterReference { Target: null } reference)
                return true;

            Add(reference.Reference);

            return false;
        }
    }
}
