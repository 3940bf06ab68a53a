using System.Text.Json;

using SylaZa.Application.Transfer;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Transfer;

namespace SylaZa.Infrastructure.Transfer;

/// <summary>
/// Reads a Postman collection v1.0: a root object with <c>id</c>, <c>name</c> and a flat
/// <c>requests</c> array, and no <c>info</c> block. Folders are rebuilt from the orders the file
/// names; scripts, saved responses, unreadable auth and requests without a URL are counted as
/// left out.
/// </summary>
public sealed class PostmanCollectionV1Reader : ICollectionFileReader
{
    public ImportedCollection? Read(CollectionFileContent content)
    {
        ArgumentNullException.ThrowIfNull(content);

        var json = content.Json;
        if (json is null) return null;

        try
        {
            return Collection(json.RootElement);
        }
        catch (JsonException)
        {
            // Malformed JSON met while walking the tree gives no collection rather than an error.
            return null;
        }
    }

    public ImportedCollection? Read(ReadOnlyMemory<byte> content)
    {
        using var encoded = new CollectionFileContent(content);
        return Read(encoded);
    }

    // A v1 file marks no variable as secret.
    private static readonly IReadOnlySet<string> NoSecret = new HashSet<string>(StringComparer.Ordinal);

    // A file carrying an info block is a later format and is not read here.
    private static ImportedCollection? Collection(JsonElement root)
    {
        // The file must have text id and name, an array of requests, and no info block; any miss
        // means this reader does not apply and returns null.
        if (root.ValueKind != JsonValueKind.Object ||
            PostmanJson.Text(root, "id") is not { } id ||
            PostmanJson.Text(root, "name") is not { } name ||
            PostmanJson.Property(root, "requests") is not { ValueKind: JsonValueKind.Array } ||
            PostmanJson.Property(root, "info") is not null) return null;

        var left = new CollectionLeftOut();
        // Only collection-level events are counted here; folder and request scripts are counted as
        // the tree places them.
        CountEvents(root, left);
        var tree = new Tree(root, left);

        var collection = new CollectionFile
        {
            Id = Guid.TryParse(id, out var parsed) ? parsed : Guid.Empty,
            Name = name,
            Settings = new ScopeSettingsDraft
            {
                Variables = PostmanCollectionReader.Variables(root, "variables", NoSecret),
                Auth = Auth(root, AuthDraft.None, left),
            },
            Items = tree.Root(),
        };

        return new ImportedCollection
        {
            Format = CollectionImportFormat.PostmanV1,
            Collection = collection,
            LeftOut = left.Counted,
        };
    }

    // No auth object gives the fallback; an auth the reader does not recognise is counted.
    private static AuthDraft Auth(JsonElement holder, AuthDraft absent, CollectionLeftOut left)
    {
        if (PostmanJson.Property(holder, "auth") is not { ValueKind: JsonValueKind.Object } auth) return absent;

        // A null fallback is passed on to the shared reader so this method, not that reader,
        // decides the result when auth is absent.
        var draft = PostmanAuthReader.Read(auth, null, out var recognised);
        if (!recognised) left.Add(CollectionImportOmissionKind.Authentications);
        return draft;
    }

    // Pre-request and test scripts are not carried over; each one is counted.
    private static void CountEvents(JsonElement holder, CollectionLeftOut left) =>
        left.Add(CollectionImportOmissionKind.Scripts,
                 PostmanJson.Array(holder, "events").Count(script => PostmanJson.Text(script, "listen") is "prerequest" or "test"));

    private static SavedRequest? Request(JsonElement request, CollectionLeftOut left)
    {
        CountEvents(request, left);
        // Besides events, a request may carry its scripts as plain text fields; each non-blank one
        // counts as one script, so a request with both fields set adds two.
        left.Add(CollectionImportOmissionKind.Scripts,
            new[] { "preRequestScript", "tests" }.Count(script => !string.IsNullOrWhiteSpace(PostmanJson.Text(request, script))));
        left.Add(CollectionImportOmissionKind.Examples,
                 PostmanJson.Array(request, "responses").Count());

        // A URL of only whitespace trims to empty and is treated as missing.
        var url = PostmanJson.Text(request, "url")?.Trim() ?? string.Empty;
        if (url.Length == 0)
        {
            // Nothing to run.
            left.Add(CollectionImportOmissionKind.RequestsWithoutAddress);
            return null;
        }

        var headers = Headers(request);
        return new SavedRequest
        {
            Id = Guid.Empty,
            Name = PostmanJson.Text(request, "name") ?? string.Empty,
            Method = PostmanCollectionReader.MethodOf(PostmanJson.Text(request, "method")),
            Url = url,
            Parameters = Rows(request, "queryParams"),
            Headers = headers,
            Body = Body(request, headers),
            Auth = Auth(request, AuthDraft.Inherit, left),
            PathValues = PathValues(request),
        };
    }

    // headerData rows first; otherwise the header text, one "Name: Value" per line, a leading
    // "//" marking a disabled header.
    private static IReadOnlyList<RequestRow> Headers(JsonElement request)
    {
        // headerData wins only when it yields at least one object row; an empty or absent array
        // falls back to the header text.
        if (Rows(request, "headerData") is { Count: > 0 } rows) return rows;

        // Only the first ':' splits, so "Host: a:8080" keeps "a:8080" as the value; a line with no
        // ':' becomes a header with an empty value, and a line whose name is blank is dropped.
        return [.. (PostmanJson.Text(request, "headers") ?? string.Empty)
            .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(line => (off: line.StartsWith("//", StringComparison.Ordinal),
                             text: line.StartsWith("//", StringComparison.Ordinal) ? line[2..] : line))
            .Select(header => (header.off, parts: header.text.Split(':', 2)))
            .Where(header => header.parts[0].Trim().Length > 0)
            .Select(header => new RequestRow
            {
                Name = header.parts[0].Trim(),
                Value = header.parts.Length > 1 ? header.parts[1].Trim() : string.Empty,
                Enabled = !header.off,
            })];
    }

    // The body by dataMode. An empty raw body, an unknown mode, or a form or multipart body
    // without rows is no body.
    private static BodyDraft Body(JsonElement request, IReadOnlyList<RequestRow> headers)
    {
        var draft = PostmanJson.Text(request, "dataMode") switch
        {
            "raw" when PostmanJson.Text(request, "rawModeData") is { Length: > 0 } raw => PostmanBodyReader.Raw(raw, LanguageOf(headers)),
            "urlencoded" => new BodyDraft { Type = BodyType.Form, Form = Rows(request, "data") },
            "params" => new BodyDraft { Type = BodyType.Multipart, Multipart = Parts(request) },
            "binary" => new BodyDraft { Type = BodyType.Binary },
            "graphql" when PostmanJson.Property(request, "graphqlModeData") is { ValueKind: JsonValueKind.Object } graphql => new BodyDraft
            {
                Type = BodyType.GraphQl,
                GraphQlQuery = PostmanJson.Text(graphql, "query") ?? string.Empty,
                GraphQlVariables = PostmanBodyReader.Variables(graphql),
            },
            _ => BodyDraft.None,
        };
        // The empty-row check runs after the mode switch so a form or multipart body whose data
        // array holds no object rows falls back to no body.
        return draft.Type switch
        {
            BodyType.Form when draft.Form.Count == 0 => BodyDraft.None,
            BodyType.Multipart when draft.Multipart.Count == 0 => BodyDraft.None,
            _ => draft,
        };
    }

    // The raw body's language from the last enabled Content-Type header: json before xml,
    // text otherwise.
    private static string? LanguageOf(IReadOnlyList<RequestRow> headers) =>
        headers.LastOrDefault(header => header.Enabled && string.Equals(header.Name, "Content-Type", StringComparison.OrdinalIgnoreCase))?.Value is { } mime
            ? mime switch
            {
                _ when mime.Contains("json", StringComparison.OrdinalIgnoreCase) => "json",
                _ when mime.Contains("xml", StringComparison.OrdinalIgnoreCase) => "xml",
                _ => "text",
            }
            : null;

    // Multipart rows; a row of type "file" keeps its source path, any other is text.
    private static IReadOnlyList<MultipartRow> Parts(JsonElement request) =>
    [
        .. PostmanJson.Array(request, "data")
            .Where(part => part.ValueKind == JsonValueKind.Object)
            .Select(part =>
            {
                var file = PostmanJson.Text(part, "type") == "file";
                return new MultipartRow
                {
                    Name = PostmanJson.Text(part, "key") ?? string.Empty,
                    Value = (file ? PostmanJson.Text(part, "src") ?? PostmanJson.Text(part, "value") : PostmanJson.Text(part, "value")) ?? string.Empty,
                    Enabled = PostmanCollectionV1Reader.IsOn(part),
                    Kind = file ? MultipartRowKind.File : MultipartRowKind.Text,
                    ContentType = PostmanJson.Text(part, "contentType") is { Length: > 0 } type ? type : null,
                    Description = PostmanJson.Text(part, "description") ?? string.Empty,
                };
            }),
    ];

    // pathVariableData (array) first; the pathVariables map only when that gives nothing.
    private static IReadOnlyList<PathParameterValue> PathValues(JsonElement request)
    {
        // Entries with neither key nor id, or an empty one, are dropped; key wins over id when
        // both are present.
        var array = PostmanJson.Array(request, "pathVariableData")
            .Select(variable => (name: PostmanJson.Text(variable, "key") ?? PostmanJson.Text(variable, "id"),
                                 value: PostmanJson.Text(variable, "value")))
            .Where(variable => variable.name is { Length: > 0 })
            .Select(variable => new PathParameterValue { Name = variable.name!, Value = variable.value ?? string.Empty })
            .ToList();
        if (array.Count > 0) return array;

        // When the map is absent or not an object, the empty array is returned as the result.
        if (PostmanJson.Property(request, "pathVariables") is not { ValueKind: JsonValueKind.Object } map) return array;
        return [.. map.EnumerateObject()
            .Where(variable => variable.Name.Length > 0)
            .Select(variable => new PathParameterValue { Name = variable.Name, Value = PostmanJson.TextOf(variable.Value) ?? string.Empty })];
    }

    private static IReadOnlyList<RequestRow> Rows(JsonElement holder, string name) =>
    [
        .. PostmanJson.Array(holder, name)
            .Where(row => row.ValueKind == JsonValueKind.Object)
            .Select(row => new RequestRow
            {
                Name = PostmanJson.Text(row, "key") ?? string.Empty,
                Value = PostmanJson.Text(row, "value") ?? string.Empty,
                Enabled = IsOn(row),
                Description = PostmanJson.Text(row, "description") ?? string.Empty,
            }),
    ];

    // A row is off when "enabled" is false or "disabled" is true; otherwise it is on.
    private static bool IsOn(JsonElement row) =>
        PostmanJson.Property(row, "enabled") is not { ValueKind: JsonValueKind.False }
        && !PostmanJson.IsTrue(row, "disabled");

    // Folders and requests indexed by id; the tree is built from the orders that reference them.
    private sealed class Tree
    {
        private readonly JsonElement _root;
        private readonly CollectionLeftOut _left;
        private readonly List<(string id, JsonElement value)> _folders = [];
        private readonly List<(string id, JsonElement value)> _requests = [];
        private readonly Dictionary<string, JsonElement> _folderById = new(StringComparer.Ordinal);
        private readonly Dictionary<string, JsonElement> _requestById = new(StringComparer.Ordinal);
        private readonly HashSet<string> _placed = new(StringComparer.Ordinal);

        public Tree(JsonElement root, CollectionLeftOut left)
        {
            _root = root;
            _left = left;
            Index(root, "folders", _folders, _folderById);
            Index(root, "requests", _requests, _requestById);
        }

        // The root's folders_order when it has one, else every folder no other folder nests.
        // Folders and requests that no order placed follow at the end, in file order.
        public IReadOnlyList<CollectionFileItem> Root()
        {
            // Ids named by any folder's folders_order are nested, so without a root folders_order
            // only the top-level folders start at the root; the nested ones are reached through
            // their parents.
            var nested = _folders.SelectMany(folder => Ids(folder.value, "folders_order")).ToHashSet(StringComparer.Ordinal);
            IEnumerable<string> root = PostmanJson.Property(_root, "folders_order") is { ValueKind: JsonValueKind.Array }
                ? Ids(_root, "folders_order")
                : _folders.Select(folder => folder.id).Where(id => !nested.Contains(id));

            var items = Items(root, Ids(_root, "order"));
            // The catch-all passes run after the ordered tree, so anything already placed is
            // skipped and only orphans, such as a folder in a cycle of folders_order or an element
            // keyed by position, land here at the top level.
            items.AddRange(Items(_folders.Select(folder => folder.id), []));
            // Orphan requests come after orphan folders, matching how each level lists its folders
            // before its requests.
            items.AddRange(Items([], _requests.Select(request => request.id)));
            return items;
        }

        // The text entries of an id array.
        private static IEnumerable<string> Ids(JsonElement holder, string name) =>
            PostmanJson.Array(holder, name).Select(PostmanJson.TextOf).OfType<string>();

        // An element without an id, or with one already taken, gets a key of its own that no
        // order can name.
        private static void Index(JsonElement root, string name, List<(string, JsonElement)> ordered, Dictionary<string, JsonElement> byId)
        {
            foreach (var element in PostmanJson.Array(root, name).Where(element => element.ValueKind == JsonValueKind.Object))
            {
                // A missing, empty or repeated id becomes "\0" plus the element's position; the
                // NUL prefix keeps it from matching any text id an order names, and the position
                // keeps it unique, so a second element with id "a" is stored as, say, "\01"
                // instead of overwriting the first.
                var key = PostmanJson.Text(element, "id") is { Length: > 0 } id && !byId.ContainsKey(id) ? id : $"\0{ordered.Count}";
                ordered.Add((key, element));
                byId[key] = element;
            }
        }

        // Each folder and request is placed once only, whichever order names it first.
        private List<CollectionFileItem> Items(IEnumerable<string> folders, IEnumerable<string> requests)
        {
            var items = new List<CollectionFileItem>();
            foreach (var folderId in folders)
            {
                // The "f:" and "r:" prefixes keep a folder and a request that share an id from
                // blocking each other in the one placed set; adding before recursing also stops a
                // folder whose folders_order names itself or an ancestor from looping.
                if (_folderById.TryGetValue(folderId, out var folder) && _placed.Add("f:" + folderId))
                {
                    // A folder's scripts are counted only when the folder is placed, and every
                    // indexed folder is placed at most once, so none is counted twice.
                    PostmanCollectionV1Reader.CountEvents(folder, _left);
                    items.Add(new CollectionFileFolder
                    {
                        Id = Guid.Empty,
                        Name = PostmanJson.Text(folder, "name") ?? string.Empty,
                        Settings = new ScopeSettingsDraft { Auth = PostmanCollectionV1Reader.Auth(folder, AuthDraft.Inherit, _left) },
                        Items = Items(Ids(folder, "folders_order"), Ids(folder, "order")),
                    });
                }
            }
            foreach (var requestId in requests)
            {
                // A request is marked placed before it is read, so one without a URL is counted as
                // left out once and is not retried by the catch-all pass at the end.
                if (_requestById.TryGetValue(requestId, out var request) && _placed.Add("r:" + requestId) &&
                    PostmanCollectionV1Reader.Request(request, _left) is { } saved)
                {
                    items.Add(new CollectionFileRequest { Request = saved });
                }
            }
            return items;
        }
    }
}
