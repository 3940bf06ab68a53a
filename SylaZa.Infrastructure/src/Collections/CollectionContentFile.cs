using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text.Json;
using SylaZa.Application.Requests;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Transfer;
using SylaZa.Infrastructure.Storage;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Domain.Identifiers;
using Microsoft.Extensions.Logging;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Environments;
using SylaZa.Domain.Assertions;
using SylaZa.Domain.Extraction;
using Jalronor.Sdk.Desktop.Credentials;
using Jalronor.Sdk.Desktop.OAuth.Settings;
using HttpMethod = SylaZa.Domain.Requests.HttpMethod;

namespace SylaZa.Infrastructure.Collections;

/// <summary>Reads and stores a collection's content, one file per collection</summary>
/// <remarks>Every collection keeps its folders, requests, environments and settings
/// together in <c>collections/&lt;identifier&gt;.json</c>.</remarks>
public sealed class CollectionContentFile(IAppDataFolder folder,
    TimeProvider clock, ILogger<CollectionContentFile> log, IDesktopPendingWriters? pendingWrites = null)
    : ICollectionContentRepository, IAsyncDisposable, IDisposable
{
    /// <summary>The one layout today</summary>
    public const int Version = 1;

    /// <summary>The folder every collection content file lives in, beside
    /// <c>workspace.json</c></summary>
    public const string FolderName = "collections";

    /// <summary>
    /// These strings are the on-disk format. Renaming one makes files already written unreadable,
    /// since the readers compare against the same constants.
    /// </summary>
    private const string JsonType = "json";
    private const string TextType = "text";
    private const string FormType = "form";
    private const string MultipartType = "multipart";
    private const string BinaryType = "binary";
    private const string GraphQlType = "graphql";
    private const string XmlType = "xml";
    private const string TextPart = "text";
    private const string FilePart = "file";
    private const string BearerType = "bearer";
    private const string BasicType = "basic";
    private const string ApiKeyType = "apiKey";
    private const string DigestType = "digest";
    private const string NtlmType = "ntlm";
    private const string AwsSignatureType = "awsSignature";
    private const string OAuth2Type = "oauth2";
    private const string InheritType = "inherit";
    private const string NoneType = "none";
    /// <summary>
    /// Shares its spelling with InTheHeader. Each is only compared within its own field.
    /// </summary>
    private const string SecretInTheHeader = "header";
    private const string SecretInTheBody = "body";
    private const string ByLocalhost = "localhost";
    private const string ByLoopback = "loopback";
    private const string FromTheEnvironment = "environment";
    private const string FromAProfile = "profile";
    private const string FromAnAccessKey = "accessKey";
    private const string InTheHeader = "header";
    private const string InTheQuery = "query";
    private const string FileOrigin = "file";
    private const string AddressOrigin = "address";
    private const string Swagger20Format = "swagger20";
    private const string OpenApi30Format = "openApi30";
    private const string OpenApi31Format = "openApi31";

    /// <summary>Taken for a content file that could not be read</summary>
    /// <remarks>A file that cannot be read is set aside, and the collection answers as
    /// one with nothing in it while the file stays on the disk.</remarks>
    private static readonly ContentRecord Nothing = new()
    {
        Version = Version,
        Folders = [],
        Requests = [],
    };

    /// <summary>
    /// Fails at construction rather than at the first read.
    /// </summary>
    private readonly IAppDataFolder _folder = folder ?? throw new ArgumentNullException(nameof(folder));
    private readonly TimeProvider _clock = clock ?? throw new ArgumentNullException(nameof(clock));
    private readonly ILogger<CollectionContentFile> _log = log ?? throw new ArgumentNullException(nameof(log));
    private readonly IDesktopPendingWriters? _pendingWrites = pendingWrites;

    /// <summary>One file per collection, opened once and reused</summary>
    /// <remarks>Every file is disposed together with this repository.</remarks>
    private readonly ConcurrentDictionary<SavedProjectId, DesktopJsonFile<ContentRecord>> _files = new();

    /// <summary>Where each file was set beside, by the load that found it broken</summary>
    /// <remarks>Recorded when the load meets it, and reported with every read of it after
    /// until the collection is removed.</remarks>
    private readonly ConcurrentDictionary<SavedProjectId, string> _movedAside = new();

    /// <summary>The collection each content record was read into</summary>
    /// <remarks>A record read again answers with the collection it was read into before,
    /// rather than being parsed again.</remarks>
    private readonly ConditionalWeakTable<ContentRecord, CollectionContent> _interpreted = [];

    /// <summary>
    /// One DesktopJsonFile per collection. The check it is handed parses the record through
    /// Interpreted, so a file is only accepted once it reads as a whole collection, and that parse
    /// is cached for ReadAsync to reuse rather than repeat.
    /// </summary>
    private DesktopJsonFile<ContentRecord> FileOf(SavedProjectId collection) =>
        _files.GetOrAdd(collection, static (id, self) => new DesktopJsonFile<ContentRecord>(self._folder,
            Path.GetRelativePath(self._folder.Path, PathIn(self._folder.Path, id)),
            StoredJsonContext.Default.ContentRecord, Nothing, self._clock, self._log,
            record => self.Interpreted(id, record) is not null, self._pendingWrites), this);

    /// <summary>The collection a record holds, read once and answered again after</summary>
    private CollectionContent? Interpreted(SavedProjectId collection, ContentRecord record)
    {
        if (_interpreted.TryGetValue(record, out CollectionContent? known))
        {
            // Keyed by record reference: only the very instance read before hits here, not an
            // equal copy.
            return known;
        }

        CollectionContent? content = Parsed(collection, record);
        if (content is null)
        {
            // A failed parse is not cached, so a record that cannot be read is parsed again on
            // each call.
            return null;
        }

        // GetValue keeps whichever entry reached the table first, so two threads parsing the same
        // record both get back the same collection. The entry lasts only as long as the record
        // object does.
        return _interpreted.GetValue(record, _ => content);
    }

    /// <inheritdoc />
    public async Task<StoredContent> ReadAsync(SavedProjectId collection, CancellationToken cancellationToken)
    {
        DesktopJsonReading<ContentRecord> reading = await FileOf(collection).ReadAsync(cancellationToken).ConfigureAwait(false);
        if (reading.MovedAside is { } copy)
        {
            // Only set when this load moved the file aside. Later reads see no copy from the file
            // itself, so the dictionary is what keeps reporting it.
            _movedAside[collection] = copy;
        }

        // Nothing is a single shared instance that the file hands back for a missing or unreadable
        // file. Comparing by reference tells that case apart from a real file that happens to hold
        // no folders or requests, which still goes through parsing.
        CollectionContent fromDisk = ReferenceEquals(reading.Value, Nothing)
            ? CollectionContent.Empty(collection)
            : Interpreted(collection, reading.Value) ?? CollectionContent.Empty(collection);
        return new StoredContent
        {
            Content = fromDisk,
            MovedAside = _movedAside.GetValueOrDefault(collection),
        };
    }

    /// <inheritdoc />
    public Task SaveAsync(CollectionContent content, CancellationToken cancellationToken)
    {
        // Fails before anything is built or queued.
        ArgumentNullException.ThrowIfNull(content);
        cancellationToken.ThrowIfCancellationRequested();

        ContentRecord record = new()
        {
            Version = Version,
            Folders = [.. content.Folders.Select(folder => new FolderRecord
            {
                Id = folder.Id.ToCanonicalString(),
                Name = folder.Name,
                ParentId = folder.Parent is { } holder ? holder.ToCanonicalString() : null,
                Position = folder.Position,
                Settings = RecordOf(folder.Settings),
            })],
            Requests = [.. content.Requests.Select(RecordOf)],
            Environments = [.. content.Environments.Select(environment => new EnvironmentRecord
            {
                Id = environment.Id.ToCanonicalString(),
                Name = environment.Name,
                Variables = Records(environment.Variables),
            })],
            ActiveEnvironmentId = content.ActiveEnvironment?.ToCanonicalString(),
            Settings = RecordOf(content.Settings),

            // Nothing when the collection answers to no specification.
            Specification = content.Specification is { } specification ? RecordOf(specification) : null,
        };

        // Keep is synchronous here and the task is already complete. Cancellation is only honoured
        // before the record is built.
        FileOf(content.Id).Keep(record);
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public async Task RemoveAsync(SavedProjectId collection, CancellationToken cancellationToken)
    {
        await FileOf(collection).DeleteAsync(cancellationToken).ConfigureAwait(false);
        // The moved-aside note is dropped only after the delete finishes, so a delete that throws
        // leaves it reported.
        _movedAside.TryRemove(collection, out _);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Only files opened through FileOf are disposed. Values is a snapshot, so a file added
        // during disposal is not included.
        foreach (DesktopJsonFile<ContentRecord> file in _files.Values)
        {
            file.Dispose();
        }
    }

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        foreach (DesktopJsonFile<ContentRecord> file in _files.Values)
        {
            await file.DisposeAsync().ConfigureAwait(false);
        }
    }

    /// <summary>The details of a collection's content, read straight from its file</summary>
    /// <remarks>A file that is missing, cannot be read or holds nothing this copy makes
    /// sense of gives empty details.</remarks>
    internal static CollectionDetails DetailsIn(string folder, SavedProjectId collection)
    {
        string path = PathIn(folder, collection);
        // Reads straight from disk with no caching and no moving aside, so a broken file is left
        // as it is.
        if (!File.Exists(path))
        {
            return CollectionDetails.Empty();
        }

        try
        {
            using FileStream stream = File.OpenRead(path);
            // A file holding the JSON literal null deserializes to null and gives empty details.
            ContentRecord? record = JsonSerializer.Deserialize(stream, StoredJsonContext.Default.ContentRecord);
            return record is not null && Parsed(collection, record) is { } content
                ? CollectionDetails.Of(content)
                : CollectionDetails.Empty();
        }
        catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException)
        {
            // Only read and parse failures are absorbed here. Anything else still throws.
            return CollectionDetails.Empty();
        }
    }

    /// <summary>Where a collection's content file lives under a data folder</summary>
    internal static string PathIn(string folder, SavedProjectId collection) =>
        Path.Combine(folder, FolderName, collection.ToCanonicalString() + ".json");

    /// <summary>The collection a record holds, or nothing when any part of it cannot be
    /// made sense of</summary>
    private static CollectionContent? Parsed(SavedProjectId collection, ContentRecord record)
    {
        // The version must equal Version exactly. A file written in any other layout, older or
        // newer, reads as nothing, never as a partial collection.
        if (record is not { Version: Version, Folders: { } folderRecords, Requests: { } requestRecords })
        {
            return null;
        }

        List<Folder> folders = new(folderRecords.Length);
        foreach (FolderRecord each in folderRecords)
        {
            // Positions must be zero or more. Folder names are trimmed and may hold 1 to 100
            // characters, so 101 characters fails the whole file.
            if (each is not { Position: int position and >= 0 } ||
                !FolderId.TryParse(each.Id, out FolderId id) ||
                Named(each.Name, Folder.MaximumNameLength) is not { } name ||
                !Holder(each.ParentId, out FolderId? parent))
            {
                return null;
            }

            // Unreadable settings on a single folder fail the whole collection.
            if (Read(each.Settings) is not { } shared)
            {
                return null;
            }

            folders.Add(Folder.Restore(id, name, parent, position, shared));
        }

        List<ApiRequest> requests = new(requestRecords.Length);
        foreach (RequestRecord each in requestRecords)
        {
            // A null entry in the requests array fails the file rather than being skipped. Names
            // are required here, bounded to 200 characters.
            if (each is null || Read(each, true) is not { } request)
            {
                return null;
            }

            requests.Add(request);
        }

        // Every folder and request must sit in a folder the collection holds.
        HashSet<FolderId> kept = folders.Select(folder => folder.Id).ToHashSet();
        // Folders are checked against the full set of ids, so a parent may appear later in the
        // array than its child. A parent id that matches no folder fails the file.
        if (!folders.All(folder => folder.Parent is not { } holder || kept.Contains(holder)) ||
            !requests.All(request => request.Folder is not { } holder || kept.Contains(holder)) ||
            Read(record.Environments ?? []) is not { } environments ||
            Read(record.Settings) is not { } collectionSettings ||
            folders.Any(folder => folder.Settings.Refusal() is not null))
        {
            // Any folder whose settings report a refusal fails the file, even when they read.
            return null;
        }

        CollectionContent content = CollectionContent.Restore(collection, folders, requests);
        // Environments go in before the collection-level settings, the scope given as null. Either
        // refusal fails the whole file.
        if (content.ReplaceEnvironments(environments).IsFailure || content.EditScopeSettings(null, collectionSettings).IsFailure)
        {
            return null;
        }

        // An active environment id that does not parse is ignored rather than failing the file.
        // What SelectEnvironment does with an unknown id is left to it.
        if (record.ActiveEnvironmentId is { } active && EnvironmentId.TryParse(active, out EnvironmentId environment))
        {
            content.SelectEnvironment(environment);
        }

        if (record.Specification is { } specification)
        {
            // A linked specification that cannot be read fails the whole collection, not just the
            // link.
            if (Read(specification) is not { } source)
            {
                return null;
            }

            content.LinkSpecification(source);
        }

        return content;
    }

    /// <summary>The specification a collection answers to, by its origin and as last synced</summary>
    private static SpecificationRecord RecordOf(SpecificationSource source) => new()
    {
        Origin = source.Origin == SpecificationOrigin.Address ? AddressOrigin : FileOrigin,
        Location = source.Location,
        Format = source.Format switch
        {
            SpecificationFormat.Swagger20 => Swagger20Format,
            SpecificationFormat.OpenApi30 => OpenApi30Format,
            _ => OpenApi31Format,
        },
        SyncedAt = source.SyncedAt,
        Hash = source.Hash,
        BaseUrl = source.BaseUrl,
        Operations =
        [
            ..source.Operations.Select(operation => new OperationRecord
            {
                RequestId = operation.Key.ToCanonicalString(),
                Key = operation.Value.Key,
                Method = operation.Value.Method,
                Url = operation.Value.Url,
                Query = [.. operation.Value.Query],
                Headers = [.. operation.Value.Headers],
                BodySchema = operation.Value.BodySchema,
                Auth = operation.Value.Auth,
            }),
        ],
    };

    /// <summary>The specification it answers to, unless the record does not hold one
    /// this copy can make sense of</summary>
    private static SpecificationSource? Read(SpecificationRecord record)
    {
        // The origin and format are parsed back rather than trusted, so a record naming
        // one this copy does not know, or missing what it must hold, gives nothing. The
        // hash and base url describe the document and where its requests point, so
        // neither is required.
        if (record is not { Location: { } location, SyncedAt: { } at, Operations: { } operations } ||
            record.Origin switch
            {
                FileOrigin => SpecificationOrigin.File,
                AddressOrigin => SpecificationOrigin.Address,
                _ => (SpecificationOrigin?)null,
            } is not { } origin ||
            record.Format switch
            {
                Swagger20Format => SpecificationFormat.Swagger20,
                OpenApi30Format => SpecificationFormat.OpenApi30,
                OpenApi31Format => SpecificationFormat.OpenApi31,
                _ => (SpecificationFormat?)null,
            } is not { } format)
        {
            return null;
        }

        // Request ids come from the record. They are not checked against the requests this
        // collection holds.
        Dictionary<RequestId, SpecifiedOperation>? imported = new();
        foreach (OperationRecord each in operations)
        {
            // Two operations naming the same request id fail the specification, because TryAdd
            // refuses the second.
            if (each is not { Key: not null, Method: not null, Url: not null, Query: not null, Headers: not null, Auth: not null } || !RequestId.TryParse(each.RequestId, out RequestId request) ||
                !imported.TryAdd(request, new SpecifiedOperation
                {
                    Key = each.Key,
                    Method = each.Method,
                    Url = each.Url,
                    Query = each.Query,
                    Headers = each.Headers,
                    BodySchema = each.BodySchema,
                    Auth = each.Auth,
                }))
            {
                return null;
            }
        }

        return new SpecificationSource
        {
            Origin = origin,
            Location = location,
            Format = format,
            SyncedAt = at,
            Hash = record.Hash,
            BaseUrl = record.BaseUrl,
            Operations = imported,
        };
    }

    /// <summary>A saved request's content as the file keeps it</summary>
    /// <remarks>Internal alongside its reverse, so every caller that writes requests in
    /// this format shares one layout.</remarks>
    internal static RequestRecord RecordOf(ApiRequest request) => new()
    {
        Id = request.Id.ToCanonicalString(),
        Name = request.Name,
        FolderId = request.Folder is { } holder ? holder.ToCanonicalString() : null,
        Position = request.Position,
        Method = request.Method.Name,
        Url = request.Url,
        Params = Rows(request.Parameters),
        Headers = Rows(request.Headers),
        Body = BodyOf(request.Body),
        Auth = AuthOf(request.Auth),
        Checks = [.. request.Assertions.Select(RecordOf)],
        Extractions = [.. request.Extractions.Select(RecordOf)],
        PathValues = [.. request.PathValues.Select(value => new PathValueRecord { Name = value.Name, Value = value.Value })],
        BodySchema = request.BodySchema,
        PreRequestScript = request.PreRequestScript.Length > 0 ? request.PreRequestScript : null,
        TestScript = request.TestScript.Length > 0 ? request.TestScript : null,
    };

    /// <summary>The request a record holds, or nothing when it holds none this copy can
    /// make sense of</summary>
    internal static ApiRequest? Read(RequestRecord each, bool nameRequired)
    {
        // `Deserialize` never runs the record's own constructor, so the contract its
        // commands enforce - a bounded identity, a name and a method this copy knows -
        // is reestablished here upon every file it is read from, and a request that
        // breaks one answers to nothing. The name is trimmed and bounded only where one
        // is required.
        if (each is not { Url: not null, Params: not null, Headers: not null, Position: int position and >= 0 } ||
            !RequestId.TryParse(each.Id, out RequestId id) ||
            (nameRequired ? Named(each.Name, ApiRequest.MaximumNameLength) : each.Name) is not { } name ||
            !Holder(each.FolderId, out FolderId? folder) ||
            !HttpMethod.TryParse(each.Method, out HttpMethod method, out _) ||
            Entries(each.Params) is not { } parameters ||
            Entries(each.Headers) is not { } headers ||
            ReadBody(each.Body) is not { } body ||
            ReadAuth(each.Auth) is not { } auth ||
            Read(each.Checks ?? []) is not { } checks ||
            ReadPathValues(each.PathValues ?? []) is not { } pathValues ||
            Read(each.Extractions ?? []) is not { } extractions)
        {
            return null;
        }

        // Scripts and body schema pass through as written; null is handed on when the file left
        // them out.
        return ApiRequest.Restore(id, name, folder, position,
            method, each.Url, parameters, headers, body, auth, checks, pathValues, each.BodySchema, extractions,
            each.PreRequestScript, each.TestScript);
    }

    /// <summary>The environments a record holds, unless two of them share an identity</summary>
    /// <remarks>One broken or repeated record leaves the whole list out, rather than a
    /// shortened one arriving.</remarks>
    private static List<ApiEnvironment>? Read(EnvironmentRecord[] records)
    {
        // One bad or repeated entry gives null for the whole list, never a shortened one.
        List<ApiEnvironment> environments = new(records.Length);
        HashSet<EnvironmentId> ids = [];
        foreach (EnvironmentRecord each in records)
        {
            // Repeated environment ids fail through ids.Add, so the list never holds two
            // environments with one identity.
            if (each is not { Name: not null, Variables: not null } || !EnvironmentId.TryParse(each.Id, out EnvironmentId id) || !ids.Add(id))
            {
                return null;
            }

            if (Read(each.Variables) is not { } variables)
            {
                return null;
            }

            environments.Add(ApiEnvironment.Restore(id, each.Name, variables));
        }

        return environments;
    }

    /// <summary>The settings a record holds, unless they cannot be made sense of</summary>
    /// <remarks>A missing record reads as no settings, and a missing authentication as an
    /// inherited one.</remarks>
    private static ScopeSettings? Read(SettingsRecord? record)
    {
        if (record is null)
        {
            // A collection or folder written without settings reads as ScopeSettings.None.
            return ScopeSettings.None;
        }

        if (record is not { Variables: { } variables } || Read(variables) is not { } sharedVariables ||
            Entries(record.Headers ?? []) is not { } sharedHeaders)
        {
            return null;
        }

        // A missing auth here means Inherit, unlike ReadAuth, where a missing record means None.
        // RecordOf(ScopeSettings) relies on this by writing null for Inherit.
        RequestAuth? sharedAuth = record.Auth is null ? RequestAuth.Inherit : ReadAuth(record.Auth);
        if (sharedAuth is null)
        {
            return null;
        }

        return new ScopeSettings
        {
            Variables = sharedVariables,
            Headers = sharedHeaders,
            Auth = sharedAuth,
            PreRequestScript = record.PreRequestScript ?? string.Empty,
            TestScript = record.TestScript ?? string.Empty,
        };
    }

    /// <summary>The variables a level holds, unless one of them cannot be made sense of</summary>
    /// <remarks>Every variable must say whether it is secret. A secret one reads back with
    /// an empty value, since its value never travels in the file; a plain one needs its
    /// value.</remarks>
    internal static List<Domain.Environments.Variable>? Read(VariableRecord[] records)
    {
        // Order is kept as written.
        List<Domain.Environments.Variable> variables = new(records.Length);
        foreach (VariableRecord each in records)
        {
            if (each is not { Name: { } name, Secret: { } secret })
            {
                return null;
            }

            // A secret's value is never in the file. It reads back empty, whatever Value the
            // record holds.
            if (secret)
            {
                variables.Add(new Domain.Environments.Variable { Name = name, Value = string.Empty, Secret = true, Description = each.Description ?? string.Empty });
                continue;
            }

            // A non-secret variable with no value fails the list rather than reading as empty.
            if (each.Value is not { } value)
            {
                return null;
            }

            variables.Add(new Domain.Environments.Variable { Name = name, Value = value, Secret = false, Description = each.Description ?? string.Empty });
        }

        return variables;
    }

    /// <summary>Settings as the file keeps them</summary>
    private static SettingsRecord RecordOf(ScopeSettings settings) => new()
    {
        Variables = Records(settings.Variables),
        Headers = Rows(settings.Headers),

        // Omitted when the scope inherits, which is what a missing one reads back as.
        Auth = settings.Auth.Kind switch
        {
            RequestAuthKind.None => new AuthRecord { Type = NoneType },
            RequestAuthKind.Inherit => null,
            var _ => AuthOf(settings.Auth),
        },
        PreRequestScript = settings.PreRequestScript.Length > 0 ? settings.PreRequestScript : null,
        TestScript = settings.TestScript.Length > 0 ? settings.TestScript : null,
    };

    /// <summary>Variables as the file keeps them, the way an environment's are</summary>
    internal static VariableRecord[] Records(IEnumerable<Domain.Environments.Variable> variables) =>
        [.. variables.Select(variable => new VariableRecord
        {
            Name = variable.Name,
            Value = variable.Secret ? null : variable.Value,
            Secret = variable.Secret,
            Description = variable.Description,
        })];

    /// <summary>
    /// Descriptions are written as held. A missing one reads back as empty in Entries.
    /// </summary>
    private static RowRecord[] Rows(IEnumerable<KeyValueEntry> entries) =>
        [.. entries.Select(entry => new RowRecord
        {
            Name = entry.Name,
            Value = entry.Value,
            Enabled = entry.Enabled,
            Description = entry.Description,
        })];

    /// <summary>A body as the file keeps it</summary>
    /// <remarks>The type tells the reader which mode it gets back, and each mode writes
    /// only the fields it uses.</remarks>
    private static BodyRecord? BodyOf(RequestBody body) => body.Kind switch
    {
        RequestBodyKind.Json => new BodyRecord { Type = JsonType, Text = body.Text },
        RequestBodyKind.Text => new BodyRecord { Type = TextType, Text = body.Text },
        RequestBodyKind.Form => new BodyRecord { Type = FormType, Fields = Rows(body.Fields) },
        RequestBodyKind.Multipart => new BodyRecord { Type = MultipartType, Parts = [.. body.Parts.Select(PartOf)] },
        RequestBodyKind.Binary => new BodyRecord { Type = BinaryType, Path = body.Path, ContentType = body.ContentType },
        RequestBodyKind.GraphQl => new BodyRecord { Type = GraphQlType, Query = body.Text, Variables = body.Variables },
        RequestBodyKind.Xml => new BodyRecord { Type = XmlType, Text = body.Text },
        var _ => null,
    };

    /// <summary>One multipart part as the file keeps it</summary>
    private static PartRecord PartOf(MultipartPart part) => new()
    {
        Name = part.Name,
        Kind = part.Kind == MultipartPartKind.File ? FilePart : TextPart,
        Value = part.Value,
        Enabled = part.Enabled,
        ContentType = part.ContentType,
        Description = part.Description,
    };

    /// <summary>The parts a record holds, unless one of them cannot be made sense of</summary>
    private static List<MultipartPart>? Parts(PartRecord[] records)
    {
        // One unreadable part fails the whole body.
        List<MultipartPart> parts = new(records.Length);
        foreach (PartRecord each in records)
        {
            // Only the two written kinds are accepted. Any other kind string fails the part and,
            // with it, the body.
            if (each is not { Name: { } name, Value: { } value, Enabled: { } enabled, Kind: TextPart or FilePart })
            {
                return null;
            }

            parts.Add(new MultipartPart
            {
                Name = name,
                Value = value,
                Enabled = enabled,
                Kind = each.Kind == FilePart ? MultipartPartKind.File : MultipartPartKind.Text,
                ContentType = each.ContentType,
                Description = each.Description ?? string.Empty,
            });
        }

        return parts;
    }

    /// <summary>The body a record holds, or nothing when it holds no mode this copy
    /// makes sense of</summary>
    /// <remarks>A record of a mode reads back through the modes' own factories, and the
    /// content is taken as written rather than checked again.</remarks>
    private static RequestBody? ReadBody(BodyRecord? record)
    {
        // A GraphQL record with no variables block is one an older copy wrote, before
        // the mode carried any - the block stays optional so it still opens, with no
        // variables of its own rather than with a file declared unreadable over it.
        return record switch
        {
            null => RequestBody.None,
            { Type: JsonType, Text: { } text } => RequestBody.Json(text),
            { Type: TextType, Text: { } text } => RequestBody.PlainText(text),
            { Type: FormType, Fields: { } fields } when Entries(fields) is { } fieldEntries => RequestBody.Form(fieldEntries),
            { Type: MultipartType, Parts: { } parts } when Parts(parts) is { } valueParts => RequestBody.Multipart(valueParts),
            { Type: BinaryType, Path: { } path } => RequestBody.Binary(path, record.ContentType),
            { Type: GraphQlType, Query: { } query } => RequestBody.GraphQl(query, record.Variables ?? string.Empty),
            { Type: XmlType, Text: { } text } => RequestBody.Xml(text),
            var _ => null,
        };
    }

    /// <summary>An authorization as the file keeps it</summary>
    /// <remarks>Written in the same names <see cref="ReadAuth"/> reads back; only whether
    /// a secret was kept travels, never the secret itself.</remarks>
    private static AuthRecord? AuthOf(RequestAuth auth) => auth.Kind switch
    {
        RequestAuthKind.Inherit => new AuthRecord { Type = InheritType },
        RequestAuthKind.Bearer => new AuthRecord { Type = BearerType, HasSecret = auth.SecretKept },
        RequestAuthKind.Basic => new AuthRecord { Type = BasicType, User = auth.User, HasSecret = auth.SecretKept },
        RequestAuthKind.ApiKey => new AuthRecord
        {
            Type = ApiKeyType,
            Name = auth.KeyName,
            In = auth.KeyPlacement == ApiKeyPlacement.Query ? InTheQuery : InTheHeader,
            HasSecret = auth.SecretKept,
        },
        RequestAuthKind.Digest => new AuthRecord { Type = DigestType, User = auth.User, HasSecret = auth.SecretKept },
        RequestAuthKind.Ntlm => new AuthRecord { Type = NtlmType, User = auth.User, Domain = auth.Domain, HasSecret = auth.SecretKept },
        RequestAuthKind.AwsSignature => new AuthRecord
        {
            Type = AwsSignatureType,
            Source = auth.Aws.Source switch
            {
                AwsCredentialSource.Profile => FromAProfile,
                AwsCredentialSource.AccessKey => FromAnAccessKey,
                var _ => FromTheEnvironment,
            },

            // Each only where its source reads it, so a file describing another source's
            // names reads back as the source it names and not as this one.
            Profile = auth.Aws.Source == AwsCredentialSource.Profile ? auth.Aws.Profile ?? string.Empty : null,
            AccessKeyId = auth.Aws.Source == AwsCredentialSource.AccessKey ? auth.Aws.AccessKeyId ?? string.Empty : null,
            Region = auth.Aws.Region,
            Service = auth.Service,
            SignBody = auth.SignBody,
            HasSecret = auth.SecretKept,
        },
        RequestAuthKind.OAuth2 => new AuthRecord
        {
            Type = OAuth2Type,
            HasSecret = auth.SecretKept,
            OAuth = RecordOf(auth.OAuth),
            Prefix = auth.HeaderPrefix,
        },
        var _ => null,
    };

    /// <summary>An OAuth 2.0 setup as the file keeps it</summary>
    /// <remarks>Every field is written as the client holds it; only the extra parameters
    /// are left out when there are none.</remarks>
    private static OAuthRecord RecordOf(OAuthClientSettings client) => new()
    {
        Flow = Camel(client.Flow.ToString()),
        Discovery = client.UsesDiscovery,
        Issuer = client.Issuer,
        AuthorizationEndpoint = client.AuthorizationEndpoint,
        TokenEndpoint = client.TokenEndpoint,
        DeviceAuthorizationEndpoint = client.DeviceAuthorizationEndpoint,
        ClientId = client.ClientId,
        Scope = client.Scope,
        Audience = client.Audience,
        SecretIn = client.SecretPlacement == OAuthSecretPlacement.Header ? SecretInTheHeader : SecretInTheBody,
        Username = client.Username,
        RedirectPort = client.RedirectPort,
        RedirectHost = client.RedirectHost == OAuthRedirectHost.Localhost ? ByLocalhost : ByLoopback,
        RedirectPath = client.RedirectPath,
        Parameters = client.ExtraParameters.Count == 0 ? null
            : new Dictionary<string, string>(client.ExtraParameters, StringComparer.Ordinal),
    };

    /// <summary>The OAuth 2.0 setup a record holds, unless it cannot be read back</summary>
    /// <remarks>The flow is read only in the spelling it is written in. A missing secret
    /// placement reads as the body, a missing redirect host as the loopback one, and a
    /// missing redirect path as the default callback.</remarks>
    private static OAuthClientSettings? Read(OAuthRecord? record)
    {
        // TryParse ignores case and also takes numbers, so the defined-value check rejects numbers
        // that name no member, and the spelling check accepts only the exact camel-case form Camel
        // writes. For example "deviceCode" passes, while "DeviceCode" or "2" does not.
        if (record is not { ClientId: { } clientId, Flow: { } flow } ||
            !Enum.TryParse(flow, true, out OAuthFlow parsed) || !Enum.IsDefined(parsed) ||
            !string.Equals(Camel(parsed.ToString()), flow, StringComparison.Ordinal) ||
            record.SecretIn is not (null or SecretInTheBody or SecretInTheHeader) ||
            record.RedirectHost is not (null or ByLoopback or ByLocalhost))
        {
            // An unknown secret placement or redirect host fails the setup. Null is allowed and
            // takes the default.
            return null;
        }

        return new OAuthClientSettings
        {
            Flow = parsed,
            UsesDiscovery = record.Discovery == true,
            Issuer = record.Issuer,
            AuthorizationEndpoint = record.AuthorizationEndpoint,
            TokenEndpoint = record.TokenEndpoint,
            DeviceAuthorizationEndpoint = record.DeviceAuthorizationEndpoint,
            ClientId = clientId,
            Scope = record.Scope,
            Audience = record.Audience,
            SecretPlacement = record.SecretIn == SecretInTheHeader ? OAuthSecretPlacement.Header : OAuthSecretPlacement.Body,
            Username = record.Username,
            RedirectPort = record.RedirectPort,
            RedirectHost = record.RedirectHost == ByLocalhost ? OAuthRedirectHost.Localhost : OAuthRedirectHost.Loopback,
            RedirectPath = record.RedirectPath ?? "/callback",
            ExtraParameters = record.Parameters is not null
                ? new Dictionary<string, string>(record.Parameters, StringComparer.Ordinal)
                : new Dictionary<string, string>(),
        };
    }

    /// <summary>The authorization a record describes, or nothing when it describes
    /// none this copy makes sense of</summary>
    /// <remarks>A missing record reads as no authorization.</remarks>
    private static RequestAuth? ReadAuth(AuthRecord? record)
    {
        return record switch
        {
            null => RequestAuth.None,

            { Type: NoneType } => RequestAuth.None,
            { Type: InheritType } => RequestAuth.Inherit,

            { Type: BearerType, HasSecret: { } secret } => RequestAuth.Bearer(secret),

            // A user and a key name are admitted only as the constructors would admit them.
            { Type: BasicType, User: { } user, HasSecret: { } secret } when RequestAuth.IsValidUser(user) =>
                RequestAuth.Basic(user, secret),
            { Type: ApiKeyType, Name: { } name, In: InTheHeader or InTheQuery, HasSecret: { } secret }
                when RequestAuth.IsValidKeyName(name, PlacementOf(record.In!)) => RequestAuth.ApiKey(name, PlacementOf(record.In!), secret),
            { Type: DigestType, User: { } user, HasSecret: { } secret } => RequestAuth.Digest(user, secret),

            // A missing domain reads back as an empty one.
            { Type: NtlmType, User: { } user, HasSecret: { } secret } => RequestAuth.Ntlm(user, record.Domain ?? string.Empty, secret),

            // Each credential source needs the fields it reads.
            { Type: AwsSignatureType, Source: FromTheEnvironment, Service: { } service, SignBody: { } signBody, HasSecret: { } secret } =>
                RequestAuth.AwsSignature(AwsCredentialSettings.FromEnvironment with { Region = record.Region }, service, signBody, secret),
            { Type: AwsSignatureType, Source: FromAProfile, Profile: { } profile, Service: { } service, SignBody: { } signBody, HasSecret: { } secret } =>
                RequestAuth.AwsSignature(new AwsCredentialSettings { Source = AwsCredentialSource.Profile, Profile = profile, Region = record.Region }, service, signBody, secret),

            // The access key id is held as written, empty or not.
            { Type: AwsSignatureType, Source: FromAnAccessKey, AccessKeyId: { } accessKeyId, Service: { } service, SignBody: { } signBody, HasSecret: { } secret } =>
                RequestAuth.AwsSignature(new AwsCredentialSettings { Source = AwsCredentialSource.AccessKey, AccessKeyId = accessKeyId, Region = record.Region }, service, signBody, secret),

            // The client setup is checked on the way, and one that cannot be read gives
            // nothing.
            { Type: OAuth2Type, HasSecret: { } secret, OAuth: { } client, Prefix: { } prefix }
                when Read(client) is { } saved => RequestAuth.OAuth2(saved, prefix, secret),

            var _ => null,
        };
    }

    /// <summary>The placement a record's location reads as</summary>
    private static ApiKeyPlacement PlacementOf(string written) =>
        written is InTheQuery ? ApiKeyPlacement.Query : ApiKeyPlacement.Header;

    /// <summary>One check as the file keeps it</summary>
    /// <remarks>Internal so every caller that writes checks shares the layout this file
    /// keeps.</remarks>
    internal static AssertionRecord RecordOf(Assertion assertion) => new()
    {
        Enabled = assertion.Enabled,
        Target = Camel(assertion.Target.ToString()),
        Selector = assertion.Selector,
        Operator = Camel(assertion.Operator.ToString()),
        Expected = assertion.Expected,
    };

    /// <summary>The checks a record holds, unless one of them cannot be made sense of</summary>
    internal static List<Assertion>? Read(AssertionRecord[] records)
    {
        List<Assertion> assertions = new(records.Length);
        foreach (AssertionRecord each in records)
        {
            // Every field of a check is required, the expected value included. An unknown target
            // or operator fails the list.
            if (each is not { Enabled: { } enabled, Target: { } target, Selector: { } selector, Operator: { } written, Expected: { } expected } ||
                Known<AssertionTarget>(target) is not { } assertionTarget ||
                Known<AssertionOperator>(written) is not { } operation)
            {
                return null;
            }

            assertions.Add(new Assertion
            {
                Enabled = enabled,
                Target = assertionTarget,
                Selector = selector,
                Operator = operation,
                Expected = expected,
            });
        }

        return assertions;
    }

    /// <summary>One extraction row as the file keeps it</summary>
    /// <remarks>Enumeration names are written in camel-case.</remarks>
    internal static ExtractionRecord RecordOf(ResponseExtraction extraction) => new()
    {
        Enabled = extraction.Enabled,
        Source = Camel(extraction.Source.ToString()),
        Selector = extraction.Selector,
        Expression = extraction.Expression,
        Variable = extraction.Variable,
        Destination = Camel(extraction.Destination.ToString()),
    };

    /// <summary>The extraction rows a record holds, unless one of them cannot be made sense of</summary>
    internal static List<ResponseExtraction>? Read(ExtractionRecord[] records)
    {
        List<ResponseExtraction> extractions = new(records.Length);
        foreach (ExtractionRecord each in records)
        {
            // The expression alone is optional and reads as empty. The other fields fail the list
            // when missing.
            if (each is not { Enabled: { } enabled, Source: { } written, Selector: { } selector, Variable: { } variable, Destination: { } destination } ||
                Known<ExtractionSource>(written) is not { } source ||
                Known<ExtractionDestination>(destination) is not { } target)
            {
                return null;
            }

            extractions.Add(new ResponseExtraction
            {
                Enabled = enabled,
                Source = source,
                Selector = selector,
                Expression = each.Expression ?? string.Empty,
                Variable = variable,
                Destination = target,
            });
        }

        return extractions;
    }

    /// <summary>The value a camel-case enumeration name stands for, or nothing when the
    /// name is not one of them</summary>
    internal static TEnum? Known<TEnum>(string written) where TEnum : struct, Enum =>
        KnownNames<TEnum>.ByName.TryGetValue(written, out TEnum value) ? value : null;

    /// <summary>The camel-case spelling of a PascalCase value name</summary>
    internal static string Camel(string name) => char.ToLowerInvariant(name[0]) + name[1..];

    /// <summary>The camel-case names an enumeration's values are written by, each mapped
    /// back to its value</summary>
    private static class KnownNames<TEnum> where TEnum : struct, Enum
    {
        /// <summary>
        /// Built once for each enumeration type, the first time Known is used with it.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, TEnum> ByName = Named();

        private static Dictionary<string, TEnum> Named()
        {
            Dictionary<string, TEnum> values = new(StringComparer.Ordinal);
            foreach (TEnum value in Enum.GetValues<TEnum>())
            {
                // TryAdd keeps the first of several values that share a spelling, where Add would
                // throw on the repeat.
                values.TryAdd(Camel(value.ToString()), value);
            }

            return values;
        }
    }

    /// <summary>The path values a record holds, unless one of them cannot be made sense of</summary>
    private static List<PathValue>? ReadPathValues(PathValueRecord[] records)
    {
        List<PathValue> values = new(records.Length);
        foreach (PathValueRecord each in records)
        {
            // Both name and value are required; an empty string counts as present.
            if (each is not { Name: { } name, Value: { } value })
            {
                return null;
            }

            values.Add(new PathValue { Name = name, Value = value });
        }

        return values;
    }

    /// <summary>The entries a record holds, unless one of them cannot be made sense of</summary>
    private static List<KeyValueEntry>? Entries(RowRecord[] records)
    {
        List<KeyValueEntry> entries = new(records.Length);
        foreach (RowRecord each in records)
        {
            // Enabled must be written explicitly; a missing flag fails the entry rather than
            // defaulting.
            if (each is not { Name: { } name, Value: { } value, Enabled: { } enabled })
            {
                return null;
            }

            entries.Add(new KeyValueEntry { Name = name, Value = value, Enabled = enabled, Description = each.Description ?? string.Empty });
        }

        return entries;
    }

    /// <summary>The trimmed name a record holds, or nothing when it cannot hold one</summary>
    private static string? Named(string? written, int maximum)
    {
        // The trim alone would still write a longer name out again and again, one through
        // every save, past the limit the form read it in against.
        string? name = written?.Trim();
        // A name that is blank after trimming, or longer than the maximum, gives nothing. Callers
        // treat that as a failed record.
        return name is { Length: > 0 } && name.Length <= maximum ? name : null;
    }

    /// <summary>Where a record's folder is, nowhere or somewhere, unless the record
    /// names none readable</summary>
    private static bool Holder(string? written, out FolderId? holder)
    {
        // Null means the record sits at the top level, which is valid. Only a written id that does
        // not parse fails.
        holder = null;
        if (written is null)
        {
            return true;
        }

        if (!FolderId.TryParse(written, out FolderId id))
        {
            return false;
        }

        holder = id;
        return true;
    }
}
