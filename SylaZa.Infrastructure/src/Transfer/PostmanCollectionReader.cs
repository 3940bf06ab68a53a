/*
 * Reads a Postman-style JSON collection, or a zip package holding one, into an ImportedCollection,
 * and returns null when the bytes are neither. Read checks for the zip signature and sends the
 * bytes to Archive or Collection. Archive unpacks every named entry under one shared byte budget,
 * takes the first entry that parses as a collection and offers the rest to the injected
 * environment reader. Collection accepts a root with an info object and an item array, picks the
 * format, and builds the root settings. It then walks items recursively into folders and requests,
 * passing one CollectionLeftOut down the walk to tally what was dropped.
 */
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text.Json;
using SylaZa.Application.Transfer;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Transfer;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Infrastructure.Transfer;

/// <summary>
/// Reads a Postman collection, or a package holding one with its environments,
/// into a portable collection. Items are given no identity of their own rather
/// than newly invented ids.
/// </summary>
public sealed class PostmanCollectionReader : ICollectionFileReader
{
    /// <summary>The most a zip may unpack to before it is refused as a bomb.</summary>
    public const long MaximumUnpackedBytes = 256L * 1024 * 1024;

    /// <summary>
    /// Parse options that allow trailing commas and skip comments instead of rejecting the text.
    /// </summary>
    internal static readonly JsonDocumentOptions Lenient = new()
    {
        AllowTrailingCommas = true,
        CommentHandling = JsonCommentHandling.Skip,
    };

    /// <summary>
    /// Offered every archive entry that is not taken as the collection.
    /// </summary>
    private readonly IEnvironmentFileReader _environments;

    public PostmanCollectionReader(IEnvironmentFileReader environments)
    {
        ArgumentNullException.ThrowIfNull(environments);
        _environments = environments;
    }

    /// <summary>
    /// The four-byte zip local file header signature; a span over constant bytes, so no array is
    /// allocated per call.
    /// </summary>
    private static ReadOnlySpan<byte> ZipMark => [0x50, 0x4B, 0x03, 0x04];

    /// <summary>
    /// Null when this is no collection file at all — whether it is text that
    /// is not JSON, or a zip holding none.
    /// </summary>
    public ImportedCollection? Read(CollectionFileContent content)
    {
        ArgumentNullException.ThrowIfNull(content);
        // Only the first four bytes decide the path; content shorter than four bytes fails
        // StartsWith and is tried as JSON.
        return content.Bytes.Span.StartsWith(ZipMark) ? Archive(content.Bytes) : Collection(content);
    }

    /// <summary>Equivalent to reading a content value created from the same bytes.</summary>
    public ImportedCollection? Read(ReadOnlyMemory<byte> content)
    {
        // The wrapper is disposable and is disposed as soon as the inner Read returns.
        using var contentValue = new CollectionFileContent(content);
        return Read(contentValue);
    }

    /// <summary>
    /// An archive normally holds the collection and one file per environment,
    /// so an import of one must keep them together. The collection is the first
    /// entry that parses as one, wherever it lies in the archive.
    /// </summary>
    private ImportedCollection? Archive(ReadOnlyMemory<byte> content)
    {
        // ZipArchive raises InvalidDataException for a corrupt package, which the catch turns into
        // null rather than a failure.
        try
        {
            // Unwritable avoids copying the bytes when the memory is backed by an array.
            using var archive = new ZipArchive(Unwritable(content), ZipArchiveMode.Read);
            // Directory entries have an empty Name and carry no data, so they are left out of both
            // the size check and the loop.
            var entries = archive.Entries.Where(entry => entry.Name.Length > 0).ToList();
            // Checks the declared unpacked sizes before anything is read; two entries declaring
            // 200 MB each total 400 MB, over the 256 MB limit, so the whole package is refused.
            if (entries.Sum(entry => entry.Length) > MaximumUnpackedBytes)
            {
                return null;
            }

            ImportedCollection? collection = null;
            var environments = new List<EnvironmentFile>();
            // Declared sizes can differ from what a stream yields, so the budget is reduced by the
            // bytes actually read and checked again for each entry.
            var room = MaximumUnpackedBytes;
            foreach (var entry in entries)
            {
                // A null body refuses the whole package, not just this entry.
                var body = BytesOf(entry, room);
                if (body is null)
                {
                    return null;
                }

                room -= body.Length;
                using var one = new CollectionFileContent(body);
                // Only the first entry that parses as a collection is taken and is never offered
                // to the environment reader; later collection-shaped entries go to the environment
                // reader instead.
                if (collection is null && Collection(one) is { } found)
                {
                    collection = found;
                    continue;
                }

                // An entry that is neither a collection nor an environment is dropped without
                // being counted.
                if (_environments.Read(body) is { } environment)
                {
                    environments.Add(environment);
                }
            }

            // Environments alone do not make an import; the format found inside the entry is
            // replaced by the archive format.
            return collection is null
                ? null
                : collection with { Format = CollectionImportFormat.RenromexArchive, Environments = environments };
        }
        catch (InvalidDataException)
        {
            // A broken package is possibly something else's.
            return null;
        }
    }

    /// <summary>
    /// TryGetArray succeeds when the memory wraps an array segment, and the stream then reads that
    /// segment directly; otherwise the bytes are copied once.
    /// </summary>
    private static MemoryStream Unwritable(ReadOnlyMemory<byte> content) =>
        MemoryMarshal.TryGetArray(content, out var segment)
            ? new MemoryStream(segment.Array!, segment.Offset, segment.Count, writable: false)
            : new MemoryStream(content.ToArray(), writable: false);

    /// <summary>
    /// Returns null when the declared length exceeds the remaining budget or when the stream yields
    /// more than that length.
    /// </summary>
    private static byte[]? BytesOf(ZipArchiveEntry entry, long room)
    {
        if (entry.Length > room)
        {
            return null;
        }

        using var stream = entry.Open();
        var body = new byte[entry.Length];
        // With throwOnEndOfStream false a stream that ends early returns fewer bytes instead of
        // throwing.
        var read = stream.ReadAtLeast(body, body.Length, throwOnEndOfStream: false);

        // A body that runs past the size the archive declares is not one we take.
        if (stream.ReadByte() >= 0)
        {
            return null;
        }

        // A short read is trimmed; a declared 100 bytes that yield only 80 give an 80-byte body,
        // and the caller's budget drops by 80.
        return read == body.Length ? body : body[..read];
    }

    private static ImportedCollection? Collection(CollectionFileContent content)
    {
        // Null here is the case where the text is not JSON.
        var document = content.Json;
        if (document is null)
        {
            return null;
        }

        try
        {
            // A JsonException raised while walking the tree makes the content count as not a
            // collection rather than failing the import.
            return Collection(document.RootElement);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// The one test that sorts this format from all the others.
    /// </summary>
    private static ImportedCollection? Collection(JsonElement root)
    {
        // Both members are required; a JSON file lacking either one, such as an environment file,
        // gives null.
        if (root.Property("info") is not { ValueKind: JsonValueKind.Object } info ||
            root.Property("item") is not { ValueKind: JsonValueKind.Array } items)
        {
            return null;
        }

        // One tally instance is passed to every nested settings and item call, so omissions from
        // all depths end up in LeftOut.
        var counted = new CollectionLeftOut();
        var renromex = root.Property("renromex");
        counted.Count(root);
        // A written renromex block wins over the schema; a schema naming v2.0 marks version 2.0, and
        // any other or missing schema is taken as 2.1.
        var format = renromex is not null
            ? CollectionImportFormat.RenromexCollection
            : info.Text("schema")?.Contains("v2.0", StringComparison.Ordinal) == true
                ? CollectionImportFormat.PostmanV20
                : CollectionImportFormat.PostmanV21;
        // The collection id comes from _postman_id when it parses and is Guid.Empty otherwise. The
        // root's missing auth means AuthDraft.None, whereas folders and requests inherit.
        // SecretsIncluded holds only when the renromex block exists and its flag is true.
        var collection = new CollectionFile
        {
            Id = Guid.TryParse(info.Text("_postman_id"), out var id) ? id : Guid.Empty,
            Name = info.Text("name") ?? string.Empty,
            Color = renromex?.Named<IdentityColor>("color"),
            Settings = Settings(root, renromex, AuthDraft.None, counted),
            Items = Items(root, counted),
            EnvironmentInUse = renromex?.Text("environment"),
            SecretsIncluded = renromex is { } written && written.IsTrue("secretsIncluded"),
        };
        return new ImportedCollection { Format = format, Collection = collection, LeftOut = counted.Counted };
    }

    /// <summary>
    /// Recurses once per folder, so the depth of the result follows the nesting of the JSON.
    /// </summary>
    private static IReadOnlyList<CollectionFileItem> Items(JsonElement holder, CollectionLeftOut left)
    {
        var items = new List<CollectionFileItem>();
        foreach (var item in holder.Array("item"))
        {
            // An entry with an item array is a folder even if it also carries a request.
            var nested = item.Property("item") is { ValueKind: JsonValueKind.Array };
            left.Count(item);
            var renromex = item.Property("renromex");
            if (nested)
            {
                items.Add(new CollectionFileFolder
                {
                    Id = Guid.Empty,
                    Name = item.Text("name") ?? string.Empty,
                    Settings = Settings(item, renromex, AuthDraft.Inherit, left),
                    Items = Items(item, left),
                });
            }
            else if (Request(item, renromex, left) is { } request)
            {
                items.Add(new CollectionFileRequest { Request = request });
            }
            else
            {
                // Counts one omission for each entry that is neither a folder nor a request with
                // an address.
                left.Add(CollectionImportOmissionKind.RequestsWithoutAddress, 1);
            }
        }

        return items;
    }

    private static ScopeSettingsDraft Settings(
        JsonElement scope,
        JsonElement? renromex,
        AuthDraft absent,
        CollectionLeftOut left)
    {
        // Secret names come from the renromex secretVariables list; entries that are not text are
        // dropped, and names match case-sensitively.
        var secret = renromex is { } written
            ? written.Array("secretVariables").Select(PostmanJson.TextOf).OfType<string>()
                .ToHashSet(StringComparer.Ordinal)
            : [];
        // Scope-level headers are read only from the renromex block; without it the list is empty.
        return new ScopeSettingsDraft
        {
            Variables = Variables(scope, "variable", secret),
            Headers = renromex is { } own ? Rows(own, "headers") : [],
            Auth = Auth(scope, renromex, absent, left),
            PreRequestScript = Script(scope, "prerequest"),
            TestScript = Script(scope, "test"),
        };
    }

    /// <summary>
    /// A variable is secret when it says so itself or when the written secret
    /// list names it.
    /// </summary>
    internal static IReadOnlyList<Contracts.Environments.VariableDraft> Variables(
        JsonElement scope,
        string name,
        IReadOnlySet<string> secret)
    {
        // Disabled variables are dropped rather than kept as disabled. The name falls back from
        // key to id, and entries with neither are skipped. For example
        // {"id":"token","value":"x","type":"secret"} becomes a secret named token with value x.
        var drafts = new List<Contracts.Environments.VariableDraft>();
        drafts.AddRange(scope
            .Array(name)
            .Where(variable => !variable.IsTrue("disabled"))
            .Select(variable => (key: variable.Text("key") ?? variable.Text("id"), variable))
            .Where(variable => variable.key is not null)
            .Select(variable => new Contracts.Environments.VariableDraft
            {
                Name = variable.key!,
                Value = variable.variable.Text("value") ?? string.Empty,
                Secret = variable.variable.Text("type") == "secret" || secret.Contains(variable.key!),
                Description = variable.variable.Text("description") ?? string.Empty,
            }));
        return drafts;
    }

    /// <summary>
    /// With no auth object the scope's own default applies; an auth that is not
    /// familiar is counted as left out.
    /// </summary>
    private static AuthDraft Auth(JsonElement holder, JsonElement? renromex, AuthDraft absent, CollectionLeftOut left)
    {
        // The default passed in is None at the collection root and Inherit for folders and
        // requests.
        if (holder.Property("auth") is not { ValueKind: JsonValueKind.Object } auth)
        {
            return absent;
        }

        // An unfamiliar auth is still returned as drafted; it is only counted.
        var draft = PostmanAuthReader.Read(auth, renromex, out var familiar);
        if (!familiar)
        {
            left.Add(CollectionImportOmissionKind.Authentications, 1);
        }

        return draft;
    }

    private static SavedRequest? Request(JsonElement item, JsonElement? renromex, CollectionLeftOut left)
    {
        var request = item.Property("request");
        // The request may be a bare URL string or an object; only the object form supplies method,
        // headers, body and auth.
        var written = request is { ValueKind: JsonValueKind.Object } requestObject ? requestObject : (JsonElement?)null;
        var url = request is { ValueKind: JsonValueKind.String } address
            ? address
            : written is { } present ? present.Property("url") : null;
        // Despite its name this holds the address; an empty address rejects the item.
        var name = url is { } present2 ? PostmanUrlReader.Address(present2) : string.Empty;
        if (name.Length == 0)
        {
            return null;
        }

        // The string form has no method, so MethodOf receives null and gives GET.
        var method = written is { } one ? one.Text("method") : null;
        return new SavedRequest
        {
            Id = Guid.Empty,
            Name = item.Text("name") ?? string.Empty,
            Method = MethodOf(method),
            Url = name,
            Parameters = url is { } present1 ? Rows(present1, "query") : [],
            Headers = written is { } present3 ? Headers(present3) : [],
            Body = written is { } present4 ? PostmanBodyReader.Read(present4, renromex) : BodyDraft.None,
            Auth = written is { } present5 ? Auth(present5, renromex, AuthDraft.Inherit, left) : AuthDraft.Inherit,
            Assertions = renromex is { } present6 ? Assertions(present6) : [],
            PathValues = url is { } present7 ? PostmanUrlReader.PathValues(present7) : [],
            BodySchema = renromex?.Text("bodySchema"),
            PreRequestScript = Script(item, "prerequest"),
            TestScript = Script(item, "test"),
        };
    }

    /// <summary>
    /// Joins every matching event's script with newlines and gives an empty string, not null, when
    /// none match.
    /// </summary>
    private static string? Script(JsonElement item, string listen) =>
        string.Join('\n', item
            .Array("event")
            .Where(script => script.Text("listen") == listen)
            .Select(script => script.Property("script") is { } part ? Lines(part) : null)
            .OfType<string>());

    /// <summary>
    /// An exec array becomes one line per element, with non-text elements kept as empty lines so
    /// the line count is preserved.
    /// </summary>
    private static string? Lines(JsonElement script) =>
        script.Property("exec") is { } exec
            ? exec.ValueKind == JsonValueKind.String
                ? exec.GetString()
                : exec.ValueKind == JsonValueKind.Array
                    ? string.Join('\n', exec.EnumerateArray().Select(line => PostmanJson.TextOf(line) ?? string.Empty))
                    : null
            : null;

    /// <summary>
    /// A known method is matched regardless of case and keeps its own spelling;
    /// any other is kept in capitals, and none at all means GET.
    /// </summary>
    internal static RequestMethod MethodOf(string? name)
    {
        // Whitespace-only names count as none and give GET. A name absent from
        // RequestMethod.Known, such as " purge ", is trimmed and kept as "PURGE".
        var method = name?.Trim();
        return method is { Length: > 0 } given
            ? RequestMethod.Known.FirstOrDefault(known => string.Equals(known.Name, given, StringComparison.OrdinalIgnoreCase))
              ?? new RequestMethod { Name = given.ToUpperInvariant() }
            : RequestMethod.Get;
    }

    /// <summary>
    /// Version 2.0 writes the headers as a block of colon lines rather than
    /// an array.
    /// </summary>
    private static IReadOnlyList<RequestRow> Headers(JsonElement request)
    {
        // A missing header or an array header goes through the ordinary row reader.
        if (request.Property("header") is not { ValueKind: JsonValueKind.String } block)
        {
            return Rows(request, "header");
        }

        var rows = new List<RequestRow>();
        // Splits each line at its first colon only, so "Host: a:8080" keeps "a:8080" as the value.
        // "X-Empty" with no colon gets an empty value, and blank lines are dropped.
        rows.AddRange((block.GetString() ?? string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(line => line.Split(':', 2))
            .Select(parts => new RequestRow { Name = parts[0].Trim(), Value = parts.Length > 1 ? parts[1].Trim() : string.Empty, Enabled = true }));
        return rows;
    }

    /// <summary>
    /// Entries that are not objects are skipped; a row is disabled only when its disabled member is
    /// true.
    /// </summary>
    internal static IReadOnlyList<RequestRow> Rows(JsonElement holder, string name)
    {
        var rows = new List<RequestRow>();
        rows.AddRange(holder
            .Array(name)
            .Where(row => row.ValueKind == JsonValueKind.Object)
            .Select(row => new RequestRow
            {
                Name = row.Text("key") ?? string.Empty,
                Value = row.Text("value") ?? string.Empty,
                Enabled = !row.IsTrue("disabled"),
                Description = row.Text("description") ?? string.Empty,
            }));
        return rows;
    }

    /// <summary>
    /// An assertion is kept only when both subject and comparison name enum values; it stays
    /// enabled unless enabled is explicitly false.
    /// </summary>
    private static IReadOnlyList<Contracts.Assertions.AssertionDraft> Assertions(JsonElement renromex)
    {
        var drafts = new List<Contracts.Assertions.AssertionDraft>();
        drafts.AddRange(renromex
            .Array("assertions")
            .Select(assertion => (assertion, subject: assertion.Named<Contracts.Assertions.AssertionSubject>("subject"), comparison: assertion.Named<Contracts.Assertions.AssertionComparison>("comparison")))
            .Where(assertion => assertion.subject is not null && assertion.comparison is not null)
            .Select(assertion => new Contracts.Assertions.AssertionDraft
            {
                Enabled = assertion.assertion.Property("enabled") is not { ValueKind: JsonValueKind.False },
                Subject = assertion.subject!.Value,
                Selector = assertion.assertion.Text("selector") ?? string.Empty,
                Comparison = assertion.comparison!.Value,
                Expected = assertion.assertion.Text("expected") ?? string.Empty,
            }));
        return drafts;
    }
}
