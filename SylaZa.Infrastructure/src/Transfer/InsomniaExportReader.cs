/*
 * Turns an Insomnia export into one ImportedCollection, or null when the input is not one. Read
 * uses the parsed JSON when the content already carries it; otherwise it scans the raw bytes for
 * an Insomnia mark and has the YAML edition converted to a JsonDocument. Export then picks format
 * 4 or format 5 from root fields. Format 4 is a flat resource list that V4Resources indexes by
 * parentId and rebuilds per workspace, while format 5 nests its folders and is walked directly.
 * Both paths share the helpers for variables, requests, bodies and auth, and thread one
 * InsomniaTemplates per collection through them to convert template text and gather the left-out
 * counts and untranslated tags that Imported copies into the result.
 */
namespace SylaZa.Infrastructure.Transfer;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using SylaZa.Application.Transfer;
using SylaZa.Contracts.Environments;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Transfer;

/// <summary>
/// Reads Insomnia exports as collections to import: the format-4 JSON export and the format-5 YAML export.
/// </summary>
public sealed class InsomniaExportReader : ICollectionFileReader
{
    /// <summary>Marks that say a byte string is probably an Insomnia export, before any reader pays for a parse.</summary>
    private static readonly string[] Marks = ["collection.insomnia.rest/5.", "__export_format"];

    /// <summary>
    /// Returns null rather than throwing when the content is neither shape of export, so a caller
    /// can try several readers in turn and keep the first non-null answer.
    /// </summary>
    public ImportedCollection? Read(CollectionFileContent content)
    {
        // A null content is a caller error and throws; everything else that fails to read ends as
        // null.
        ArgumentNullException.ThrowIfNull(content);
        try
        {
            // Content that already parsed as JSON goes straight to Export; only content without a
            // JSON parse is tried as YAML.
            if (content.Json is { } json)
            {
                return Export(json.RootElement);
            }
            // The YAML document is disposed when Read returns, after Export has copied out all the
            // text it needs into the result.
            using var document = Yaml(content.Text);
            return document is null ? null : Export(document.RootElement);
        }
        catch (JsonException)
        {
            // A JsonException from the YAML conversion or from reading elements means the input is
            // not a readable export, so the reader declines it instead of failing the import.
            return null;
        }
    }

    /// <summary>
    /// Reads an Insomnia export held as bytes, through <see cref="Read(CollectionFileContent)"/>.
    /// </summary>
    public ImportedCollection? Read(ReadOnlyMemory<byte> content)
    {
        // The wrapper is disposed as soon as the inner Read has built its result.
        using var collection = new CollectionFileContent(content);
        return Read(collection);
    }

    /// <summary>The YAML edition of an export, read only when the text carries one of the <see cref="Marks"/>.</summary>
    private static JsonDocument? Yaml(ReadOnlyMemory<byte> bytes)
    {
        // A mark may sit anywhere in the bytes, not only at the start. Each mark is encoded to
        // UTF-8 on every call and searched for as a byte sequence, and empty input stops before
        // any search.
        if (bytes.IsEmpty || !Marks.Any(mark => bytes.Span.IndexOf(System.Text.Encoding.UTF8.GetBytes(mark)) >= 0))
        {
            return null;
        }
        // The whole buffer is decoded as UTF-8 and handed to InsomniaYaml.Read, whose
        // JsonDocument, or null, Read then treats exactly like the JSON edition.
        return InsomniaYaml.Read(System.Text.Encoding.UTF8.GetString(bytes.Span));
    }

    /// <summary>
    /// Format 4 is tried first and needs all three root fields to match; anything else must carry a
    /// format-5 type to be read, and any other object yields null.
    /// </summary>
    private static ImportedCollection? Export(JsonElement root)
    {
        if (root.ValueKind != JsonValueKind.Object)
        {
            return null;
        }
        if (PostmanJson.Text(root, "_type") == "export"
            && PostmanJson.Text(root, "__export_format") == "4"
            && PostmanJson.Property(root, "resources") is { ValueKind: JsonValueKind.Array })
        {
            // Version 4: one resource list for the whole application, each workspace one import of its own.
            return V4(root);
        }
        // A root with no type, or with one from another format, falls through to null here.
        var type = PostmanJson.Text(root, "type");
        return type is not null && type.StartsWith(V5Type, StringComparison.Ordinal) ? V5(root) : null;
    }

    /// <summary>
    /// The test is a prefix match, so any minor revision of format 5 is accepted.
    /// </summary>
    private const string V5Type = "collection.insomnia.rest/5.";

    /// <summary>The resources a format-4 export counts among the left out, in every workspace it carries.</summary>
    private static readonly IReadOnlyDictionary<string, CollectionImportOmissionKind> LeftOutResources =
        new Dictionary<string, CollectionImportOmissionKind>(StringComparer.Ordinal)
        {
            ["cookie_jar"] = CollectionImportOmissionKind.CookieJars,
            ["api_spec"] = CollectionImportOmissionKind.ApiSpecs,
            ["unit_test"] = CollectionImportOmissionKind.UnitTests,
            ["proto_file"] = CollectionImportOmissionKind.ProtoFiles,
        };

    /// <summary>Format 4 nests no children under a workspace, so they sit in one flat resource list keyed by <c>parentId</c>.</summary>
    private sealed class V4Resources
    {
        /// <summary>
        /// Maps each parentId to the resources naming it, in the order they appear in the resource
        /// list; only non-empty parent ids are indexed.
        /// </summary>
        private readonly Dictionary<string, List<JsonElement>> _children = new(StringComparer.Ordinal);

        /// <summary>
        /// Workspaces in document order; only those with a non-empty _id are kept, which lets
        /// Collection assume an identifier.
        /// </summary>
        public List<JsonElement> Workspaces { get; } = [];

        /// <summary>
        /// A single pass builds both the workspace list and the parent index, so every later lookup
        /// is a dictionary hit rather than a rescan of the resource list.
        /// </summary>
        public V4Resources(JsonElement root)
        {
            // Entries of the resource list that are not objects are skipped without notice.
            foreach (var resource in PostmanJson.Array(root, "resources").Where(resource => resource.ValueKind == JsonValueKind.Object))
            {
                // A workspace is also indexed under its own parentId below when it has one; the
                // two checks are independent.
                if (PostmanJson.Text(resource, "_type") == "workspace"
                    && PostmanJson.Text(resource, "_id") is { Length: > 0 })
                {
                    Workspaces.Add(resource);
                }
                // A resource whose parentId names no resource stays in the index but is never
                // reached from any workspace, so it is neither imported nor counted.
                if (PostmanJson.Text(resource, "parentId") is { Length: > 0 } parent)
                {
                    if (!_children.TryGetValue(parent, out var list))
                    {
                        list = [];
                        _children[parent] = list;
                    }
                    list.Add(resource);
                }
            }
        }

        /// <summary>One workspace as one collection: its first base environment with its sub-environments, and its whole tree, request groups becoming folders.</summary>
        public ImportedCollection Collection(JsonElement workspace)
        {
            // A fresh InsomniaTemplates per workspace keeps left-out counts and untranslated tags
            // separate for each collection that comes out of one export.
            var templates = new InsomniaTemplates();
            // Never null here, since only workspaces with a non-empty _id were collected; hence
            // the null-forgiving uses below.
            var identifier = PostmanJson.Text(workspace, "_id");
            var name = PostmanJson.Text(workspace, "name") ?? string.Empty;
            IReadOnlyList<VariableDraft> variables = [];
            IReadOnlyList<EnvironmentFile> environments = [];
            // The base environment is the workspace child of type environment with the lowest
            // metaSortKey, ties going to document order; its data becomes the collection's own
            // variables.
            if (InsomniaExportReader.Sorted(Of(identifier!, "environment"), SortKey).Take(1).ToList() is [{ } active])
            {
                // The workspace name is passed as the holder of these variables.
                variables = InsomniaExportReader.Variables(PostmanJson.Property(active, "data"), name, templates);
                // Sub-environments are the environment children of the base environment, sorted
                // the same way; a base environment without an _id yields no sub-environments.
                environments = PostmanJson.Text(active, "_id") is { Length: > 0 } environment
                    ?
                    [
                        ..InsomniaExportReader.Sorted(Of(environment, "environment"), SortKey)
                            .Select(sub => InsomniaExportReader.Environment(sub, PostmanJson.Property(sub, "data"), templates)),
                    ]
                    : [];
            }
            // Counting walks the whole tree before the items are built, so omissions under folders
            // are counted even though those resources are never visited by Items.
            CountLeftOut(identifier!, templates);
            // The workspace id is seeded so that a group whose tree leads back to the workspace is
            // not walked again.
            var visited = new HashSet<string>(StringComparer.Ordinal) { identifier! };
            // Any child that is neither a request group nor a request is ignored here, which
            // includes environments and the left-out resource types.
            var items = Items(identifier!, templates, visited);
            // The result always carries the InsomniaV4 format tag.
            return InsomniaExportReader.Imported(CollectionImportFormat.InsomniaV4, name, variables, environments, items, templates);
        }

        /// <summary>Format 4 orders siblings by <c>metaSortKey</c>.</summary>
        private static double SortKey(JsonElement resource) => Number(resource, "metaSortKey");

        /// <summary>The resources one resource names as its parent, of one type, still in document order.</summary>
        private IEnumerable<JsonElement> Of(string parent, string type) =>
            _children.TryGetValue(parent, out var list)
                ? list.Where(resource => PostmanJson.Text(resource, "_type") == type)
                : [];

        /// <summary>The children a folder nests, request groups becoming folders; <paramref name="visited"/> stops a tree that calls itself.</summary>
        private List<CollectionFileItem> Items(string parent, InsomniaTemplates templates, HashSet<string> visited)
        {
            // A parent with no children yields an empty list, which gives an empty folder rather
            // than no folder.
            var items = new List<CollectionFileItem>();
            if (!_children.TryGetValue(parent, out var children))
            {
                return items;
            }
            // Children are ordered by metaSortKey; a missing or unreadable key counts as 0.
            foreach (var resource in InsomniaExportReader.Sorted(children, SortKey))
            {
                switch (PostmanJson.Text(resource, "_type"))
                {
                    case "request_group":
                        // A group with no _id, or with an id already used at any depth of this
                        // workspace, is dropped with its subtree, so a parentId loop or a repeated
                        // _id cannot recurse without end.
                        if (PostmanJson.Text(resource, "_id") is { Length: > 0 } identifier && visited.Add(identifier))
                        {
                            // The children are passed as a delegate that Folder calls last, so the
                            // folder's own scripts, variables and auth pass through templates
                            // before any of its children.
                            items.Add(InsomniaExportReader.Folder(resource, templates, () => Items(identifier, templates, visited)));
                        }
                        break;
                    case "request":
                        // A request whose address is empty comes back null and is left out here;
                        // Request has already counted it.
                        if (InsomniaExportReader.Request(resource, templates) is { } request)
                        {
                            items.Add(new CollectionFileRequest { Request = request });
                        }
                        break;
                }
            }
            return items;
        }

        /// <summary>Counts the resources under a workspace that the import leaves out, at any depth.</summary>
        private void CountLeftOut(string workspace, InsomniaTemplates templates)
        {
            // Separate from the visited set of Items, so counting and building each walk the tree
            // once on their own.
            var visited = new HashSet<string>(StringComparer.Ordinal) { workspace };
            // A breadth-first walk from the workspace down through every level, including request
            // groups and environments.
            var frontier = new Queue<string>([workspace]);
            while (frontier.TryDequeue(out var parent))
            {
                if (!_children.TryGetValue(parent, out var children))
                {
                    // A leaf resource has no entry in the index and adds nothing to the frontier.
                    continue;
                }
                foreach (var resource in children)
                {
                    // Each matching resource adds one of its kind; for example a workspace holding
                    // a cookie jar and, under a folder, two unit tests gives CookieJars 1 and
                    // UnitTests 2.
                    if (PostmanJson.Text(resource, "_type") is { } type && LeftOutResources.TryGetValue(type, out var kind))
                    {
                        templates.LeftOut.Add(kind);
                    }
                    if (PostmanJson.Text(resource, "_id") is { Length: > 0 } identifier && visited.Add(identifier))
                    {
                        // A resource is enqueued once per distinct id, so a repeated or looping id
                        // ends the walk instead of cycling.
                        frontier.Enqueue(identifier);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every workspace of a format-4 export becomes one collection; with several, the first carries them all.
    /// </summary>
    private static ImportedCollection? V4(JsonElement root)
    {
        // One pass over the resource list serves every workspace of the export.
        var resources = new V4Resources(root);
        // Workspaces are built in document order, which decides which one comes first.
        var collections = resources.Workspaces.Select(resources.Collection).ToList();
        // With no workspace the export reads as null. With three, the first collection is copied
        // with Workspaces holding all three, where the first entry is that collection as it was
        // before the copy, without its Workspaces list.
        return collections.Count switch
        {
            0 => null,
            1 => collections[0],
            _ => collections[0] with { Workspaces = collections },
        };
    }

    /// <summary>
    /// Format 5 nests folders inside the document itself, so it needs no parent index and no
    /// visited set, because a JSON tree cannot lead back to itself.
    /// </summary>
    private static ImportedCollection? V5(JsonElement root)
    {
        // One InsomniaTemplates for the whole file, since a format-5 export holds one collection.
        var templates = new InsomniaTemplates();
        var name = PostmanJson.Text(root, "name") ?? string.Empty;

        IReadOnlyList<VariableDraft> variables = [];
        IReadOnlyList<EnvironmentFile> environments = [];
        // Without an environments object the collection gets neither variables nor environments.
        if (PostmanJson.Property(root, "environments") is { ValueKind: JsonValueKind.Object } block)
        {
            // The base environment's data becomes the collection variables, held under the
            // collection name.
            variables = InsomniaExportReader.Variables(PostmanJson.Property(block, "data"), name, templates);
            environments =
            [
                ..InsomniaExportReader.Sorted(PostmanJson.Array(block, "subEnvironments"), InsomniaExportReader.V5SortKey)
                    .Select(environment => InsomniaExportReader.Environment(environment, PostmanJson.Property(environment, "data"), templates)),
            ];
        }

        // A cookie jar object counts once, however many cookies it holds.
        if (PostmanJson.Property(root, "cookieJar") is { ValueKind: JsonValueKind.Object })
        {
            templates.LeftOut.Add(CollectionImportOmissionKind.CookieJars);
        }

        // A missing collection array gives an empty item list, not a null result.
        var items = V5Items(PostmanJson.Array(root, "collection"), templates);
        return InsomniaExportReader.Imported(CollectionImportFormat.InsomniaV5, name, variables, environments, items, templates);
    }

    /// <summary>The children a folder nests, in order, requests as requests and further folders as folders.</summary>
    private static List<CollectionFileItem> V5Items(IEnumerable<JsonElement> items, InsomniaTemplates templates)
    {
        var folder = new List<CollectionFileItem>();
        // Siblings are ordered by meta.sortKey; items with no meta or no readable key sort as 0.
        foreach (var item in Sorted(items, V5SortKey))
        {
            // Any item with a children array is a folder, even when the array is empty; only items
            // without one are tried as requests.
            if (PostmanJson.Property(item, "children") is { ValueKind: JsonValueKind.Array } children)
            {
                // The delegate is called at the end of Folder, after the folder's own fields are
                // converted.
                folder.Add(Folder(item, templates, () => V5Items(children.EnumerateArray(), templates)));
            }
            else if (Request(item, templates) is { } request)
            {
                folder.Add(new CollectionFileRequest { Request = request });
            }
        }
        return folder;
    }

    /// <summary>
    /// The collection and its folders carry Guid.Empty as their Id, and the collection holds only
    /// variables among its settings.
    /// </summary>
    private static ImportedCollection Imported(
        CollectionImportFormat format,
        string name,
        IReadOnlyList<VariableDraft> variables,
        IReadOnlyList<EnvironmentFile> environments,
        IReadOnlyList<CollectionFileItem> items,
        InsomniaTemplates templates) =>
        new()
        {
            Format = format,
            Collection = new CollectionFile { Id = Guid.Empty, Name = name, Settings = new ScopeSettingsDraft { Variables = variables }, Items = items },
            Environments = environments,
            LeftOut = templates.LeftOut.Counted,
            UntranslatedTags = [.. templates.Untranslated],
        };

    /// <summary>
    /// Auth absent on a folder means Inherit, while a disabled one means None, so a disabled folder
    /// auth stops inheritance below it.
    /// </summary>
    private static CollectionFileFolder Folder(JsonElement folder, InsomniaTemplates templates, Func<IReadOnlyList<CollectionFileItem>> items)
    {
        var name = PostmanJson.Text(folder, "name") ?? string.Empty;
        // The folder's scripts are counted as left out before its children's.
        CountScripts(folder, templates);
        var settings = new ScopeSettingsDraft
        {
            Variables = InsomniaExportReader.Variables(PostmanJson.Property(folder, "environment"), name, templates),
            Auth = Auth(folder, AuthDraft.Inherit, name, templates),
        };
        // The children are built only now, when items() is called.
        return new CollectionFileFolder { Id = Guid.Empty, Name = name, Settings = settings, Items = items() };
    }

    /// <summary>
    /// Variables are converted under the environment's own name, then reduced to key and value
    /// pairs.
    /// </summary>
    private static EnvironmentFile Environment(JsonElement environment, JsonElement? data, InsomniaTemplates templates)
    {
        var name = PostmanJson.Text(environment, "name") ?? string.Empty;
        return new EnvironmentFile
        {
            Name = name,
            Variables =
            [
                ..InsomniaExportReader.Variables(data, name, templates)
                    .Select(variable => new EnvironmentFileVariable { Key = variable.Name, Value = variable.Value }),
            ],
        };
    }

    /// <summary>Objects and arrays keep their JSON text, strings have their templates converted, other values are written as text.</summary>
    private static IReadOnlyList<VariableDraft> Variables(JsonElement? data, string holder, InsomniaTemplates templates)
    {
        // A missing block, or one that is not an object, gives no variables instead of an error.
        if (data is not { ValueKind: JsonValueKind.Object } block)
        {
            return [];
        }
        // For example {"host":"{{ base }}","n":8080,"o":{"a":1}} gives host with its template
        // converted, n as the text PostmanJson.TextOf yields for 8080, and o as the raw text
        // {"a":1}; a value that TextOf turns into null becomes empty.
        return
        [
            ..block.EnumerateObject().Select(variable => new VariableDraft
            {
                Name = variable.Name,
                Value = variable.Value.ValueKind switch
                {
                    JsonValueKind.Object or JsonValueKind.Array => variable.Value.GetRawText(),
                    JsonValueKind.String => templates.Converted(variable.Value.GetString(), holder),
                    _ => PostmanJson.TextOf(variable.Value) ?? string.Empty,
                },
            }),
        ];
    }

    /// <summary>
    /// The request name is the holder passed to every template conversion below.
    /// </summary>
    private static SavedRequest? Request(JsonElement request, InsomniaTemplates templates)
    {
        var name = PostmanJson.Text(request, "name") ?? string.Empty;
        // Scripts are counted before the address check, so a request dropped for a missing address
        // still has its scripts counted.
        CountScripts(request, templates);

        // The address is trimmed before conversion, so one that is only spaces counts as having no
        // address.
        var url = templates.Converted(PostmanJson.Text(request, "url")?.Trim(), name);
        if (url.Length == 0)
        {
            // A request without an address cannot be kept; it is counted as left out.
            templates.LeftOut.Add(CollectionImportOmissionKind.RequestsWithoutAddress);
            return null;
        }
        // Saved requests carry Guid.Empty as their Id.
        return new SavedRequest
        {
            Id = Guid.Empty,
            Name = name,
            Method = PostmanCollectionReader.MethodOf(PostmanJson.Text(request, "method")),
            Url = url,
            Parameters = Rows(request, "parameters", name, templates),
            Headers = Rows(request, "headers", name, templates),
            Body = Body(request, name, templates),
            Auth = Auth(request, AuthDraft.Inherit, name, templates),
            PathValues =
            [
                .. PostmanJson.Array(request, "pathParameters")
                    .Where(parameter => { var key = PostmanJson.Text(parameter, "name"); return key is { Length: > 0 }; })
                    .Select(parameter => new PathParameterValue
                    {
                        Name = PostmanJson.Text(parameter, "name"),
                        Value = templates.Converted(PostmanJson.Text(parameter, "value"), name),
                    }),
            ],
        };
    }

    /// <summary>Scripts are not imported; each one that is not blank is counted as left out.</summary>
    private static void CountScripts(JsonElement holder, InsomniaTemplates templates)
    {
        // Format 5 keeps scripts under a scripts object, while format 4 keeps them as fields of
        // the holder; both places are read for either format.
        var scripts = PostmanJson.Property(holder, "scripts") is { ValueKind: JsonValueKind.Object } block ? (JsonElement?)block : null;
        // Four candidates are gathered, two top-level and two from the scripts object, each null
        // when absent.
        string?[] bodies = [PostmanJson.Text(holder, "preRequestScript"), PostmanJson.Text(holder, "afterResponseScript"), scripts is { } s ? PostmanJson.Text(s, "preRequest") : null, scripts is { } t ? PostmanJson.Text(t, "afterResponse") : null];
        // For example a blank preRequestScript and a non-empty scripts.afterResponse add 1; with
        // none set the count added is 0.
        templates.LeftOut.Add(CollectionImportOmissionKind.Scripts, bodies.Count(script => !string.IsNullOrWhiteSpace(script)));
    }

    /// <summary>
    /// The name parameter is the array property to read, while request is the holder name handed to
    /// conversion. Rows that are not objects are dropped, and a row is enabled unless its disabled
    /// field is true.
    /// </summary>
    private static IReadOnlyList<RequestRow> Rows(JsonElement holder, string name, string request, InsomniaTemplates templates) =>
        [
            .. PostmanJson.Array(holder, name)
                .Where(row => row.ValueKind == JsonValueKind.Object)
                .Select(row => new RequestRow
                {
                    Name = templates.Converted(PostmanJson.Text(row, "name"), request),
                    Value = templates.Converted(PostmanJson.Text(row, "value"), request),
                    Enabled = !PostmanJson.IsTrue(row, "disabled"),
                    Description = PostmanJson.Text(row, "description") ?? string.Empty,
                }),
        ];

    /// <summary>
    /// A missing or non-object body means no body.
    /// </summary>
    private static BodyDraft Body(JsonElement request, string name, InsomniaTemplates templates)
    {
        if (PostmanJson.Property(request, "body") is not { ValueKind: JsonValueKind.Object } body)
        {
            return BodyDraft.None;
        }
        // Parameters and case are stripped, so "Application/JSON; charset=utf-8" becomes
        // "application/json".
        var mime = (PostmanJson.Text(body, "mimeType") ?? string.Empty)
            .Split(';')[0].Trim().ToLowerInvariant();
        // The text is converted once, before the body kind is known, and shared by every
        // text-based branch.
        var text = templates.Converted(PostmanJson.Text(body, "text"), name);
        // Exact types win over the substring tests, and json is tested before xml, so a type that
        // names both reads as JSON; an empty type with text goes to PostmanBodyReader.Raw.
        var result = mime switch
        {
            "application/x-www-form-urlencoded" => new BodyDraft { Type = BodyType.Form, Form = Rows(body, "params", name, templates) },
            "multipart/form-data" => new BodyDraft { Type = BodyType.Multipart, Multipart = Parts(body, name, templates) },
            "application/graphql" => GraphQl(text),
            "application/octet-stream" => new BodyDraft { Type = BodyType.Binary, BinaryPath = PostmanJson.Text(body, "fileName") ?? string.Empty },
            "" => text.Length is 0 ? BodyDraft.None : PostmanBodyReader.Raw(text, null),
            _ when mime.Contains("json", StringComparison.Ordinal) => new BodyDraft { Type = BodyType.Json, Json = text },
            _ when mime.Contains("xml", StringComparison.Ordinal) => new BodyDraft { Type = BodyType.Xml, Xml = text },
            _ => new BodyDraft { Type = BodyType.Text, Text = text },
        };
        // A form or multipart body without rows is no body at all.
        return result.Type switch
        {
            BodyType.Form when result.Form.Count is 0 => BodyDraft.None,
            BodyType.Multipart when result.Multipart.Count is 0 => BodyDraft.None,
            _ => result,
        };
    }

    /// <summary>A GraphQL body is JSON text with its query and variables; text that does not read as an object is kept as the query.</summary>
    private static BodyDraft GraphQl(string text)
    {
        // The text has already passed through template conversion, so the parse sees converted
        // text.
        try
        {
            // Empty text fails to parse and ends in the fallback below with an empty query.
            using var document = JsonDocument.Parse(text);
            // Only an object root is split into query and variables; a JSON array or scalar is
            // kept whole as the query.
            if (document.RootElement.ValueKind == JsonValueKind.Object)
            {
                return new BodyDraft
                {
                    Type = BodyType.GraphQl,
                    GraphQlQuery = PostmanJson.Text(document.RootElement, "query") ?? string.Empty,
                    GraphQlVariables = PostmanBodyReader.Variables(document.RootElement),
                };
            }
        }
        catch (JsonException)
        {
        }
        // Reached both for text that is not JSON and for JSON that is not an object.
        return new BodyDraft { Type = BodyType.GraphQl, GraphQlQuery = text };
    }

    /// <summary>
    /// Parts that are not objects are dropped, and a part is enabled unless its disabled field is
    /// true.
    /// </summary>
    private static IReadOnlyList<MultipartRow> Parts(JsonElement body, string request, InsomniaTemplates templates) =>
        [
            .. PostmanJson.Array(body, "params").Where(part => part.ValueKind == JsonValueKind.Object).Select(part =>
            {
                // Only a type of exactly "file" makes a file part; any other or missing type is
                // text.
                var kind = PostmanJson.Text(part, "type") == "file";
                // A file part takes its value from fileName without conversion, while a text part
                // converts its value.
                return new MultipartRow
                {
                    Name = templates.Converted(PostmanJson.Text(part, "name"), request),
                    Value = kind ? PostmanJson.Text(part, "fileName") ?? string.Empty : templates.Converted(PostmanJson.Text(part, "value"), request),
                    Enabled = !PostmanJson.IsTrue(part, "disabled"),
                    Kind = kind ? MultipartRowKind.File : MultipartRowKind.Text,
                    Description = PostmanJson.Text(part, "description") ?? string.Empty,
                };
            }),
        ];

    /// <summary>The authentication of a request or folder; a scheme this program does not know is counted as left out.</summary>
    private static AuthDraft Auth(JsonElement holder, AuthDraft absent, string name, InsomniaTemplates templates)
    {
        // The caller decides what a missing block or a missing type means; every call here passes
        // Inherit.
        if (PostmanJson.Property(holder, "authentication") is not { ValueKind: JsonValueKind.Object } auth
            || PostmanJson.Text(auth, "type") is not { Length: > 0 } type)
        {
            return absent;
        }
        // Disabled gives None rather than the absent value, so it also stops inheritance.
        if (PostmanJson.IsTrue(auth, "disabled"))
        {
            return AuthDraft.None;
        }
        // Every field below goes through template conversion under the holder's name.
        string? Text(string key) => templates.Converted(PostmanJson.Text(auth, key), name);
        // Turns an empty converted value into null for settings where empty means unset.
        string? TextOrNull(string key) => Text(key) is { Length: > 0 } text ? text : null;
        // For example an apikey block with addTo "queryParams" gives a query key; any other addTo,
        // or none, places the key in a header.
        return type switch
        {
            "none" => AuthDraft.None,
            "bearer" => new AuthDraft { Type = AuthType.Bearer, Token = Text("token") },
            "basic" => new AuthDraft { Type = AuthType.Basic, User = Text("username"), Password = Text("password") },
            "digest" => new AuthDraft { Type = AuthType.Digest, User = Text("username"), Password = Text("password") },
            "ntlm" => new AuthDraft { Type = AuthType.Ntlm, User = Text("username"), Password = Text("password") },
            "apikey" => new AuthDraft
            {
                Type = AuthType.ApiKey,
                KeyName = Text("key"),
                KeyValue = Text("value"),
                KeyLocation = PostmanJson.Text(auth, "addTo") == "queryParams" ? ApiKeyLocation.Query : ApiKeyLocation.Header,
            },
            "iam" => new AuthDraft
            {
                Type = AuthType.AwsSignature,
                AwsSource = Jalronor.Sdk.Desktop.Credentials.AwsCredentialSource.AccessKey,
                AwsAccessKeyId = Text("accessKeyId"),
                AwsSecretKey = Text("secretAccessKey"),
                AwsSessionToken = Text("sessionToken"),
                AwsRegion = Text("region"),
                AwsService = Text("service"),
            },
            "oauth2" => new AuthDraft
            {
                Type = AuthType.OAuth2,
                // Any other grant type falls back to the authorization code flow with PKCE.
                OAuth = new Jalronor.Sdk.Desktop.OAuth.Settings.OAuthClientSettings
                {
                    Flow = PostmanJson.Text(auth, "grantType") switch
                    {
                        "client_credentials" => Jalronor.Sdk.Desktop.OAuth.Settings.OAuthFlow.ClientCredentials,
                        "password" => Jalronor.Sdk.Desktop.OAuth.Settings.OAuthFlow.Password,
                        "implicit" => Jalronor.Sdk.Desktop.OAuth.Settings.OAuthFlow.Implicit,
                        _ => Jalronor.Sdk.Desktop.OAuth.Settings.OAuthFlow.AuthorizationCode,
                    },
                    AuthorizationEndpoint = TextOrNull("authorizationUrl"),
                    TokenEndpoint = TextOrNull("accessTokenUrl"),
                    ClientId = Text("clientId"),
                    Scope = TextOrNull("scope"),
                    Audience = TextOrNull("audience"),
                    SecretPlacement = PostmanJson.IsTrue(auth, "credentialsInBody")
                        ? Jalronor.Sdk.Desktop.OAuth.Settings.OAuthSecretPlacement.Body
                        : Jalronor.Sdk.Desktop.OAuth.Settings.OAuthSecretPlacement.Header,
                    Username = TextOrNull("username"),
                },
                OAuthClientSecret = Text("clientSecret"),
                OAuthPassword = Text("password"),
                OAuthPrefix = TextOrNull("tokenPrefix") ?? "Bearer",
            },
            _ => Gone(),
        };

        // Any type not matched above counts once as a left-out authentication and clears auth
        // rather than inheriting.
        AuthDraft Gone()
        {
            // Counted once per holder, so two requests with one unknown scheme each add 2.
            templates.LeftOut.Add(CollectionImportOmissionKind.Authentications);
            return AuthDraft.None;
        }
    }

    /// <summary>
    /// The objects among the items, ordered by their sort key; items with equal keys keep their document order.
    /// </summary>
    private static IEnumerable<JsonElement> Sorted(IEnumerable<JsonElement> items, Func<JsonElement, double> key) =>
        items.Where(item => item.ValueKind == JsonValueKind.Object).OrderBy(key);

    /// <summary>
    /// Any meta property is read for sortKey, whatever its kind; without meta the key is 0, so such
    /// items sort among those keyed 0 in document order.
    /// </summary>
    private static double V5SortKey(JsonElement item) =>
        PostmanJson.Property(item, "meta") is { } meta ? Number(meta, "sortKey") : 0;

    /// <summary>An export's sort key, wherever the format keeps it.</summary>
    private static double Number(JsonElement element, string name) =>
        double.TryParse(PostmanJson.Text(element, name), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;
}
