using System.Text;
using SylaZa.Domain.Assertions;
using SylaZa.Domain.Environments;
using SylaZa.Domain.Extraction;
using SylaZa.Domain.Scripts;
using SylaZa.Domain.Transfer;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Domain;
using Jalronor.Sdk.Domain.Ordering;

namespace SylaZa.Domain.Requests;

/// <summary>
/// The content of a collection of requests: its folders, the requests kept in
/// them, the environments they can be run against and the settings shared
/// across the collection.
/// </summary>
public sealed class CollectionContent : AggregateRoot<SavedProjectId>
{
    public const int MaximumDepth = 6;

    private readonly List<Folder> _folders = [];
    private readonly List<ApiRequest> _requests = [];
    private readonly List<ApiEnvironment> _environments = [];

    /// <summary>
    /// The collection's own shared settings, the outermost scope its folders
    /// and requests inherit from.
    /// </summary>
    public ScopeSettings Settings { get; private set; } = ScopeSettings.None;

    public IReadOnlyList<Folder> Folders => _folders;
    public IReadOnlyList<ApiRequest> Requests => _requests;

    /// <summary>
    /// The environments the collection's requests can be run against. Empty
    /// when the collection keeps none.
    /// </summary>
    public IReadOnlyList<ApiEnvironment> Environments => _environments;

    /// <summary>
    /// The environment chosen for running the requests, or nothing when none
    /// is: the requests then run against no environment (see
    /// `EnvironmentInUse`).
    /// </summary>
    public EnvironmentId? ActiveEnvironment { get; private set; }

    /// <summary>
    /// The specification the collection is linked to, or nothing when none is.
    /// </summary>
    public SpecificationSource? Specification { get; private set; }

    /// <summary>
    /// The environment the collection runs its requests against: the one
    /// `ActiveEnvironment` points at among `Environments`. Nothing when none
    /// is chosen or the chosen one is not kept.
    /// </summary>
    public ApiEnvironment? EnvironmentInUse =>
        ActiveEnvironment is not { } active
            ? null
            : _environments.FirstOrDefault(environment => environment.Id == active);

    private CollectionContent() { }

    public static CollectionContent Empty(SavedProjectId collection) => new() { Id = collection };

    /// <summary>
    /// Rebuilds a collection's content from its folders and requests, with no
    /// environments.
    /// </summary>
    public static CollectionContent Restore(
        SavedProjectId collection,
        IEnumerable<Folder> folders,
        IEnumerable<ApiRequest> requests)
    {
        ArgumentNullException.ThrowIfNull(folders);
        ArgumentNullException.ThrowIfNull(requests);
        var content = Empty(collection);
        content._folders.AddRange(folders);
        content._requests.AddRange(requests);
        return content;
    }

    /// <summary>
    /// Rebuilds a collection's content including its environments and the
    /// active one among them. An active id that none of the environments has
    /// is dropped.
    /// </summary>
    public static CollectionContent Restore(
        SavedProjectId collection,
        IEnumerable<Folder> folders,
        IEnumerable<ApiRequest> requests,
        IEnumerable<ApiEnvironment> environments,
        EnvironmentId? active)
    {
        ArgumentNullException.ThrowIfNull(environments);
        var content = Restore(collection, folders, requests);
        content._environments.AddRange(environments);
        // Applies the same rule as `ReplaceEnvironments`: an active id must name a kept
        // environment.
        content.ActiveEnvironment = active is { } chosen && content._environments.Any(environment => environment.Id == chosen)
            ? chosen
            : null;
        return content;
    }

    /// <summary>
    /// Rebuilds a collection's content including its environments and its own
    /// shared settings.
    /// </summary>
    public static CollectionContent Restore(
        SavedProjectId collection,
        IEnumerable<Folder> folders,
        IEnumerable<ApiRequest> requests,
        IEnumerable<ApiEnvironment> environments,
        EnvironmentId? active,
        ScopeSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        var content = Restore(collection, folders, requests, environments, active);
        content.Settings = settings;
        return content;
    }

    /// <summary>
    /// A copy of the content under another id. Folders and requests keep their
    /// ids; the environments, the active one, the settings and the linked
    /// specification are carried over.
    /// </summary>
    public CollectionContent CopiedAs(SavedProjectId collection)
    {
        var copy = Restore(
            collection,
            _folders.Select(folder => folder.CopyAs(folder.Id, folder.Name, folder.Parent, folder.Position)),
            _requests.Select(request => request.CopyAs(request.Id, request.Name, request.Folder, request.Position)),
            _environments,
            ActiveEnvironment,
            Settings);
        copy.Specification = Specification;
        return copy;
    }

    /// <summary>
    /// Links the collection to a specification.
    /// </summary>
    public void LinkSpecification(SpecificationSource source) => Specification = source;

    /// <summary>
    /// Replaces the environments wholesale, in the order given. Two sharing an
    /// id is misuse; one refused beside those before it
    /// (`ApiEnvironment.RefusalBeside`) fails the replacement. The active one
    /// stays when still kept; otherwise none is active anymore.
    /// </summary>
    public Result ReplaceEnvironments(IReadOnlyList<ApiEnvironment> environments)
    {
        ArgumentNullException.ThrowIfNull(environments);
        // Duplicate ids throw, as this is misuse, while an environment refused by `RefusalBeside`
        // is an expected outcome returned as a failure.
        if (environments.Select(environment => environment.Id).Distinct().Count() != environments.Count)
        {
            throw new ArgumentException(
                "Two environments have the same id.",
                nameof(environments));
        }
        for (var at = 0; at < environments.Count; at++)
        {
            // Each environment is checked only against the ones before it, so the refusal names
            // the later of two that conflict.
            if (environments[at].RefusalBeside(environments.Take(at)) is { } refusal)
            {
                return Result.Failure(refusal);
            }
        }
        // The list is cleared only once every check has passed, so a refused replacement keeps the
        // old environments.
        _environments.Clear();
        _environments.AddRange(environments);
        // Reads the active one against the new list, so an active id that is no longer kept is
        // cleared.
        if (EnvironmentInUse is null)
        {
            ActiveEnvironment = null;
        }
        return Result.Success();
    }

    /// <summary>
    /// Chooses the environment the requests run against, or, given `null`,
    /// none. Refused when no kept environment has the id given.
    /// </summary>
    public Result SelectEnvironment(EnvironmentId? id)
    {
        if (id is { } chosen && _environments.All(environment => environment.Id != chosen))
        {
            return Result.Failure(RequestErrors.NotFound());
        }
        ActiveEnvironment = id;
        return Result.Success();
    }

    /// <summary>
    /// Edits the shared settings of a folder, or of the collection itself for
    /// `null`. Refused when the folder is not kept or the settings are refused
    /// (`ScopeSettings.Refusal`).
    /// </summary>
    public Result EditScopeSettings(FolderId? folder, ScopeSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        var home = folder is not null ? FolderOf(folder.Value) : null;
        if (folder is not null && home is null)
        {
            return Result.Failure(RequestErrors.NotFound());
        }
        if (settings.Refusal() is { } refusal)
        {
            return Result.Failure(refusal);
        }
        if (home is null)
        {
            Settings = settings;
        }
        else
        {
            home.Configure(settings);
        }
        return Result.Success();
    }

    /// <summary>
    /// The shared settings of the collection for `null`, or of a folder of it.
    /// Nothing when no such folder is kept.
    /// </summary>
    public ScopeSettings? SettingsOf(FolderId? folder)
    {
        if (folder is not { } id)
        {
            return Settings;
        }
        return FolderOf(id)?.Settings;
    }

    /// <summary>
    /// `folder` and the folders above it up to the top level, outermost first.
    /// Empty for `null` or a folder that is not kept.
    /// </summary>
    public IReadOnlyList<Folder> FoldersAround(FolderId? folder)
    {
        var folders = new List<Folder>();
        // Each step climbs to the parent and inserts it at the front, so the list ends outermost
        // first.
        for (var home = folder is { } placed ? FolderOf(placed) : null; home is not null; home = home.Parent is { } parent ? FolderOf(parent) : null)
        {
            folders.Insert(0, home);
        }
        return folders;
    }

    public Result CreateFolder(FolderId id, string name, FolderId? parent)
    {
        // A taken id throws rather than failing, before the name is even checked.
        RefuseTaken(id.Value);
        // Folder names may be up to 100 characters after trimming.
        var named = Named(name, Folder.MaximumNameLength);
        if (named is null)
        {
            return Result.Failure(NameRefusal(name, Folder.MaximumNameLength));
        }
        if (parent is { } folder && FolderOf(folder) is null)
        {
            return Result.Failure(RequestErrors.NotFound());
        }
        // The parent's depth counts every folder from the parent up to the top, so a new folder
        // would sit at depth plus one; at `MaximumDepth` that would exceed it. At the top level
        // the depth is 0.
        if (DepthOf(parent) >= MaximumDepth)
        {
            return Result.Failure(RequestErrors.TooDeep());
        }
        _folders.Add(Folder.Restore(id, named, parent, SparseOrder<IContentItem>.AtTheEndOf(ChildrenOf(parent))));
        return Result.Success();
    }

    public Result CreateRequest(RequestId id, string name, FolderId? folder)
    {
        RefuseTaken(id.Value);
        // Request names may be up to 200 characters after trimming.
        var named = Named(name, ApiRequest.MaximumNameLength);
        if (named is null)
        {
            return Result.Failure(NameRefusal(name, ApiRequest.MaximumNameLength));
        }
        if (folder is { } placed && FolderOf(placed) is null)
        {
            return Result.Failure(RequestErrors.NotFound());
        }
        var at = SparseOrder<IContentItem>.AtTheEndOf(ChildrenOf(folder));
        // A new request starts as a GET with an empty address, no parameters or headers, no body,
        // and a login inherited from the scopes around it.
        _requests.Add(ApiRequest.Restore(
            id,
            named,
            folder,
            at,
            HttpMethod.Get,
            string.Empty,
            [],
            [],
            RequestBody.None,
            RequestAuth.Inherit));
        return Result.Success();
    }

    public Result RenameFolder(FolderId id, string name)
    {
        if (FolderOf(id) is not { } folder)
        {
            return Result.Failure(RequestErrors.NotFound());
        }
        if (Named(name, Folder.MaximumNameLength) is not { } named)
        {
            return Result.Failure(NameRefusal(name, Folder.MaximumNameLength));
        }
        folder.Rename(named);
        return Result.Success();
    }

    public Result RenameRequest(RequestId id, string name)
    {
        if (_requests.FirstOrDefault(request => request.Id == id) is not { } request)
        {
            return Result.Failure(RequestErrors.NotFound());
        }
        if (Named(name, ApiRequest.MaximumNameLength) is not { } named)
        {
            return Result.Failure(NameRefusal(name, ApiRequest.MaximumNameLength));
        }
        request.Rename(named);
        return Result.Success();
    }

    public Result EditRequest(
        RequestId id,
        HttpMethod method,
        string url)
    {
        if (_requests.FirstOrDefault(request => request.Id == id) is not { } request)
        {
            return Result.Failure(RequestErrors.NotFound());
        }
        return EditRequest(id, method, url, request.Parameters, request.Headers, request.Body);
    }

    public Result EditRequest(
        RequestId id,
        HttpMethod method,
        string url,
        IReadOnlyList<KeyValueEntry> parameters,
        IReadOnlyList<KeyValueEntry> headers)
    {
        ArgumentNullException.ThrowIfNull(parameters);
        ArgumentNullException.ThrowIfNull(headers);
        if (_requests.FirstOrDefault(request => request.Id == id) is not { } request)
        {
            return Result.Failure(RequestErrors.NotFound());
        }
        return EditRequest(id, method, url, parameters, headers, request.Body);
    }

    public Result EditRequest(
        RequestId id,
        HttpMethod method,
        string url,
        IReadOnlyList<KeyValueEntry> parameters,
        IReadOnlyList<KeyValueEntry> headers,
        RequestBody body)
    {
        ArgumentNullException.ThrowIfNull(parameters);
        ArgumentNullException.ThrowIfNull(headers);
        ArgumentNullException.ThrowIfNull(body);
        if (_requests.FirstOrDefault(request => request.Id == id) is not { } request)
        {
            return Result.Failure(RequestErrors.NotFound());
        }
        return EditRequest(id, method, url, parameters, headers, body, request.Auth);
    }

    public Result EditRequest(
        RequestId id,
        HttpMethod method,
        string url,
        IReadOnlyList<KeyValueEntry> parameters,
        IReadOnlyList<KeyValueEntry> headers,
        RequestBody body,
        RequestAuth auth)
    {
        ArgumentNullException.ThrowIfNull(parameters);
        ArgumentNullException.ThrowIfNull(headers);
        ArgumentNullException.ThrowIfNull(body);
        ArgumentNullException.ThrowIfNull(auth);
        if (_requests.FirstOrDefault(request => request.Id == id) is not { } request)
        {
            return Result.Failure(RequestErrors.NotFound());
        }
        return EditRequest(
            id,
            method,
            url,
            parameters,
            headers,
            body,
            auth,
            request.Assertions);
    }

    public Result EditRequest(
        RequestId id,
        HttpMethod method,
        string url,
        IReadOnlyList<KeyValueEntry> parameters,
        IReadOnlyList<KeyValueEntry> headers,
        RequestBody body,
        RequestAuth auth,
        IReadOnlyList<Assertion> assertions)
    {
        ArgumentNullException.ThrowIfNull(parameters);
        ArgumentNullException.ThrowIfNull(headers);
        ArgumentNullException.ThrowIfNull(body);
        ArgumentNullException.ThrowIfNull(auth);
        ArgumentNullException.ThrowIfNull(assertions);
        if (_requests.FirstOrDefault(request => request.Id == id) is not { } request)
        {
            return Result.Failure(RequestErrors.NotFound());
        }
        return EditRequest(
            id,
            method,
            url,
            parameters,
            headers,
            body,
            auth,
            assertions,
            request.PathValues);
    }

    public Result EditRequest(
        RequestId id,
        HttpMethod method,
        string url,
        IReadOnlyList<KeyValueEntry> parameters,
        IReadOnlyList<KeyValueEntry> headers,
        RequestBody body,
        RequestAuth auth,
        IReadOnlyList<Assertion> assertions,
        IReadOnlyList<PathValue> pathValues)
    {
        // This overload passes the lists on without checking for null; the final overload throws
        // for them.
        if (_requests.FirstOrDefault(request => request.Id == id) is not { } request)
        {
            return Result.Failure(RequestErrors.NotFound());
        }
        return EditRequest(id, method, url, parameters, headers, body, auth, assertions, pathValues, request.BodySchema);
    }

    /// <summary>
    /// Edits the request with the given description, keeping its extractions.
    /// A blank body schema is kept as none.
    /// </summary>
    public Result EditRequest(
        RequestId id,
        HttpMethod method,
        string url,
        IReadOnlyList<KeyValueEntry> parameters,
        IReadOnlyList<KeyValueEntry> headers,
        RequestBody body,
        RequestAuth auth,
        IReadOnlyList<Assertion> assertions,
        IReadOnlyList<PathValue> pathValues,
        string? bodySchema)
    {
        if (_requests.FirstOrDefault(request => request.Id == id) is not { } request)
        {
            return Result.Failure(RequestErrors.NotFound());
        }
        return EditRequest(
            id,
            method,
            url,
            parameters,
            headers,
            body,
            auth,
            assertions,
            pathValues,
            bodySchema,
            request.Extractions);
    }

    /// <summary>
    /// Rebuilds the request from its given description. Refused over an
    /// address longer than 8000 characters (`AddressTooLong`), a header name
    /// that cannot be written (`InvalidHeaderName`), a body too large
    /// (`BodyTooLarge`), a body schema over 1 MiB of UTF-8 (`BodySchemaTooLarge`),
    /// a basic login with an invalid user (`InvalidBasicUser`) or an invalid
    /// API key name (`InvalidApiKeyName`).
    /// </summary>
    public Result EditRequest(
        RequestId id,
        HttpMethod method,
        string url,
        IReadOnlyList<KeyValueEntry> parameters,
        IReadOnlyList<KeyValueEntry> headers,
        RequestBody body,
        RequestAuth auth,
        IReadOnlyList<Assertion> assertions,
        IReadOnlyList<PathValue> pathValues,
        string? bodySchema,
        IReadOnlyList<ResponseExtraction> extractions)
    {
        ArgumentNullException.ThrowIfNull(extractions);
        ArgumentNullException.ThrowIfNull(parameters);
        ArgumentNullException.ThrowIfNull(headers);
        ArgumentNullException.ThrowIfNull(body);
        ArgumentNullException.ThrowIfNull(auth);
        ArgumentNullException.ThrowIfNull(assertions);
        ArgumentNullException.ThrowIfNull(pathValues);
        if (_requests.FirstOrDefault(request => request.Id == id) is not { } request)
        {
            return Result.Failure(RequestErrors.NotFound());
        }

        // A null address is kept as empty.
        var address = url ?? string.Empty;
        if (address.Length > ApiRequest.MaximumAddressLength)
        {
            return Result.Failure(RequestErrors.AddressTooLong(ApiRequest.MaximumAddressLength));
        }
        // Headers with an empty name are let through; only named ones must be writable.
        var invalidHeader = headers.FirstOrDefault(header =>
            header.Name.Length > 0
            && !HeaderName.IsWritable(header.Name));
        if (invalidHeader is not null)
        {
            return Result.Failure(RequestErrors.InvalidHeaderName(invalidHeader.Name));
        }
        if (body.TooLarge)
        {
            return Result.Failure(RequestErrors.BodyTooLarge());
        }
        // A blank or whitespace schema is stored as none, so it never reaches the size check.
        var schema = string.IsNullOrWhiteSpace(bodySchema) ? null : bodySchema;
        // The limit is 1 MiB (1048576 bytes) of UTF-8, not characters; text outside ASCII takes
        // more than one byte per character.
        if (schema is not null && Encoding.UTF8.GetByteCount(schema) > ApiRequest.MaximumBodySchemaBytes)
        {
            return Result.Failure(RequestErrors.BodySchemaTooLarge());
        }
        // The user is checked only for basic logins, while the key name is left to
        // `IsValidKeyName` for every kind along with its placement.
        if (auth.Kind is RequestAuthKind.Basic && !RequestAuth.IsValidUser(auth.User))
        {
            return Result.Failure(RequestErrors.InvalidBasicUser());
        }
        if (!RequestAuth.IsValidKeyName(auth.KeyName, auth.KeyPlacement))
        {
            return Result.Failure(RequestErrors.InvalidApiKeyName(auth.KeyName));
        }
        // Every check runs before this, so a refused edit changes nothing.
        request.Edit(method, address, parameters, headers, body, auth, assertions, pathValues, schema, extractions);
        return Result.Success();
    }

    /// <summary>
    /// Replaces a request's pre-request and test scripts as one (empty when
    /// none). Refused when either is over 256 KiB of UTF-8.
    /// </summary>
    public Result ScriptRequest(RequestId id, string? preRequestScript, string? testScript)
    {
        if (_requests.FirstOrDefault(request => request.Id == id) is not { } request)
        {
            return Result.Failure(RequestErrors.NotFound());
        }
        var pre = preRequestScript ?? string.Empty;
        var tests = testScript ?? string.Empty;
        // Both scripts are measured before either is set, so a refused pair leaves both unchanged.
        // 262144 bytes is 256 KiB.
        if (Encoding.UTF8.GetByteCount(pre) > ApiRequest.MaximumScriptBytes
            || Encoding.UTF8.GetByteCount(tests) > ApiRequest.MaximumScriptBytes)
        {
            return Result.Failure(RequestErrors.ScriptTooLarge());
        }
        request.Script(pre, tests);
        return Result.Success();
    }

    /// <summary>
    /// Removes a folder and everything kept under it, subfolders and requests
    /// alike.
    /// </summary>
    public Result RemoveFolder(FolderId id)
    {
        if (FolderOf(id) is null)
        {
            return Result.Failure(RequestErrors.NotFound());
        }
        // The removed folder joins its subfolders so that requests kept directly in it are removed
        // too.
        var removed = FoldersUnder(id).Append(id).ToHashSet();
        _folders.RemoveAll(folder => removed.Contains(folder.Id));
        _requests.RemoveAll(request => request.Folder is { } holder && removed.Contains(holder));
        return Result.Success();
    }

    public Result RemoveRequest(RequestId id)
    {
        // The id is looked up and removed in one pass, and nothing removed means it was not kept.
        if (_requests.RemoveAll(request => request.Id == id) <= 0)
        {
            return Result.Failure(RequestErrors.NotFound());
        }
        return Result.Success();
    }

    /// <summary>
    /// Duplicates a folder or request just after it, named through
    /// `nameOfCopy` so that no sibling has the copy's name (`CopyName`). A
    /// folder brings along everything kept under it.
    /// </summary>
    public Result Duplicate(
        Guid item,
        Func<string, int, string> nameOfCopy,
        ItemCopies copies)
    {
        ArgumentNullException.ThrowIfNull(nameOfCopy);
        ArgumentNullException.ThrowIfNull(copies);
        if (ItemOf(item) is not { } original)
        {
            return Result.Failure(RequestErrors.NotFound());
        }
        var siblings = ChildrenOf(original.Container);
        // These are the same limits that creating and renaming apply to folders (100) and requests
        // (200).
        var maximum = original is Folder ? Folder.MaximumNameLength : ApiRequest.MaximumNameLength;
        var name = CopyName(original.Name, siblings, nameOfCopy, maximum);
        // The copy goes right after the original among its siblings.
        var position = SparseOrder<IContentItem>.PlaceAfter(
            siblings,
            SparseOrder<IContentItem>.IndexOf(siblings, each => each.Key == item));
        CopyInto(original, this, original.Container, position, name, copies, top: true);
        return Result.Success();
    }

    public Result Move(
        Guid item,
        FolderId? folder,
        int? position)
    {
        if (ItemOf(item) is not { } of || (folder is { } placed && FolderOf(placed) is null))
        {
            return Result.Failure(RequestErrors.NotFound());
        }
        if (of is Folder held && Refusal(this, held, folder) is { } refusal)
        {
            return Result.Failure(refusal);
        }
        // The moved item is left out of its new siblings first, so a move within the same folder
        // does not count it twice when working out its slot.
        var items = ChildrenOf(folder).Where(each => each.Key != item).ToList();
        // A missing position means the end; one out of range is clamped. Example: with three other
        // siblings, position 7 becomes 3, the slot after the last one.
        var between = position is { } at ? Math.Clamp(at, 0, items.Count) : items.Count;
        // `PlaceAfter` takes the index of the sibling to follow, so -1 stands for the slot before
        // the first one.
        var order = SparseOrder<IContentItem>.PlaceAfter(items, between - 1);
        if (of is Folder onto)
        {
            onto.Place(folder, order);
        }
        else if (of is ApiRequest request)
        {
            request.Place(folder, order);
        }
        return Result.Success();
    }

    /// <summary>
    /// Copies the items of `source` (possibly this collection itself) to the
    /// end of `folder` here (the top level when `null`), in the order given.
    /// </summary>
    public Result Paste(
        CollectionContent source,
        IReadOnlyList<Guid> items,
        FolderId? folder,
        ItemCopies copies)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(items);
        ArgumentNullException.ThrowIfNull(copies);
        // Every item is looked up before anything is copied, so a single unknown id refuses the
        // whole paste and leaves the collection untouched.
        var originals = items.Select(source.ItemOf).ToList();
        if (originals.Any(original => original is null) || (folder is { } placed && FolderOf(placed) is null))
        {
            return Result.Failure(RequestErrors.NotFound());
        }
        // All folders are checked before the first copy is made, so a refused one does not leave
        // earlier items already pasted.
        foreach (var held in originals.OfType<Folder>())
        {
            if (Refusal(source, held, folder) is { } refusal)
            {
                return Result.Failure(refusal);
            }
        }
        foreach (var original in originals)
        {
            CopyInto(
                original!,
                source,
                folder,
                SparseOrder<IContentItem>.AtTheEndOf(ChildrenOf(folder)),
                original!.Name,
                copies,
                top: true);
        }
        return Result.Success();
    }

    /// <summary>
    /// The folders and requests held directly under `folder` (the collection's
    /// top level when `null`), ordered among themselves.
    /// </summary>
    public IReadOnlyList<IContentItem> ChildrenOf(FolderId? folder) =>
    [
        .. _folders.Cast<IContentItem>().Concat(_requests)
            .Where(item => item.Container == folder)
            .OrderBy(item => item.Position),
    ];

    /// <summary>
    /// How many requests a folder keeps, counting those of its subfolders.
    /// </summary>
    public int RequestsIn(FolderId folder)
    {
        var holders = FoldersUnder(folder).Append(folder).ToHashSet();
        return _requests.Count(request => request.Folder is { } holder && holders.Contains(holder));
    }

    /// <summary>
    /// The name trimmed, or nothing when it is empty once trimmed or longer
    /// than `maximum`.
    /// </summary>
    private static string? Named(string name, int maximum)
    {
        // A null name is treated as empty and is refused.
        var trimmed = name?.Trim() ?? string.Empty;
        return trimmed.Length > 0 && trimmed.Length <= maximum ? trimmed : null;
    }

    /// <summary>
    /// Why `Named` refused a name: empty (`NameRequired`) or too long
    /// (`NameTooLong` naming the maximum).
    /// </summary>
    private static Error NameRefusal(string name, int maximum) =>
        string.IsNullOrWhiteSpace(name)
            ? RequestErrors.NameRequired()
            : RequestErrors.NameTooLong(maximum);

    /// <summary>
    /// The first folder with the id wins; ids are kept unique by `RefuseTaken`.
    /// </summary>
    private Folder? FolderOf(FolderId id) =>
        _folders.FirstOrDefault(folder => folder.Id == id);

    private IContentItem? ItemOf(Guid id) =>
        _folders.FirstOrDefault(folder => folder.Id.Value == id) as IContentItem
            ?? _requests.FirstOrDefault(request => request.Id.Value == id);

    /// <summary>
    /// Why `held`, from `source`, cannot be placed under `folder` here: into
    /// itself or one of its subfolders when `source` is this collection
    /// (`IntoItself`), or nested deeper than `MaximumDepth` (`TooDeep`).
    /// Nothing when it can.
    /// </summary>
    private Error? Refusal(CollectionContent source, Folder held, FolderId? folder)
    {
        // Moving a folder under itself or anything below it would leave the moved branch with no
        // path to the top level, so this is checked only when the folder comes from this same
        // collection.
        if (ReferenceEquals(source, this)
            && folder is { } target
            && (target == held.Id || FoldersUnder(held.Id).Contains(target)))
        {
            return RequestErrors.IntoItself();
        }
        // Example: placing a folder with one level of subfolders (height 2) under a folder at
        // depth 4 gives 6, which is allowed; one more level beneath it gives 7, which is refused.
        return DepthOf(folder) + source.HeightOf(held.Id) <= MaximumDepth
            ? null
            : RequestErrors.TooDeep();
    }

    /// <summary>
    /// How many folders the tree takes from `folder` down to its deepest
    /// subfolder, counted including both — 1 for one without any.
    /// </summary>
    private int HeightOf(FolderId folder) =>
        1 + _folders
            .Where(each => each.Parent == folder)
            .Select(each => HeightOf(each.Id))
            .DefaultIfEmpty()
            .Max();

    /// <summary>
    /// Copies `original` from `source` under `folder` here, a folder with
    /// everything kept under it, each copy given the id `copies` hands out.
    /// </summary>
    private void CopyInto(
        IContentItem original,
        CollectionContent source,
        FolderId? folder,
        int position,
        string name,
        ItemCopies copies,
        bool top)
    {
        if (original is Folder held)
        {
            // The children are read before the copy is added. When `source` is this collection and
            // the folder is pasted into itself, the new copy is then not part of its own children.
            var children = source.ChildrenOf(held.Id);
            var copy = new FolderId(copies.Take(held.Id.Value, isFolder: true, top));
            // A copy id that is already taken is misuse and throws partway through, after earlier
            // copies of a branch may already have been added.
            RefuseTaken(copy.Value);
            _folders.Add(held.CopyAs(copy, name, folder, position));
            foreach (var child in children)
            {
                // Children keep their own positions and names, since they land in a fresh folder
                // where no siblings can clash.
                CopyInto(child, source, copy, child.Position, child.Name, copies, top: false);
            }
        }
        else if (original is ApiRequest request)
        {
            var copy = new RequestId(copies.Take(request.Id.Value, isFolder: false, top));
            RefuseTaken(copy.Value);
            _requests.Add(request.CopyAs(copy, name, folder, position));
        }
    }

    /// <summary>
    /// Asks `nameOfCopy` for the copy's name, the original cut to what room
    /// `maximum` leaves (never between the halves of a surrogate pair), until
    /// no sibling has that name, case ignored.
    /// </summary>
    private static string CopyName(
        string original,
        IReadOnlyList<IContentItem> siblings,
        Func<string, int, string> nameOfCopy,
        int maximum)
    {
        // Counts up until some copy number gives a name no sibling has, case ignored; this only
        // ends if `nameOfCopy` yields a fresh name for some number.
        for (var copy = 1; ; copy++)
        {
            // The room is the maximum length minus what `nameOfCopy` adds around an empty original
            // for this copy number, so the full name stays within `maximum`.
            var room = Math.Max(maximum - nameOfCopy(string.Empty, copy).Length, 0);
            // Cutting after a high surrogate would leave half a character, so the cut moves back
            // by one.
            if (room > 0 && room < original.Length && char.IsHighSurrogate(original[room - 1]))
            {
                room--;
            }
            var name = nameOfCopy(original.Length <= room ? original : original[..room], copy);
            if (!siblings.Any(sibling =>
                    string.Equals(sibling.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                return name;
            }
        }
    }

    /// <summary>
    /// The depth of `folder` — how many folders its place is nested under,
    /// counting itself; `0` at the top level (a null argument).
    /// </summary>
    private int DepthOf(FolderId? folder)
    {
        var depth = 0;
        for (var at = folder is { } placed ? FolderOf(placed) : null; at is not null;
            at = at.Parent is { } parent ? FolderOf(parent) : null)
        {
            depth += 1;
        }
        return depth;
    }

    /// <summary>
    /// The id of every folder kept under `folder`, at any depth, each followed
    /// by those under it.
    /// </summary>
    private IEnumerable<FolderId> FoldersUnder(FolderId folder)
    {
        // The children are copied to a list before recursing, so the lazy walk does not enumerate
        // `_folders` while nested walks read it as well.
        foreach (var child in _folders.Where(each => each.Parent == folder).Select(each => each.Id).ToList())
        {
            yield return child;
            foreach (var under in FoldersUnder(child))
            {
                yield return under;
            }
        }
    }

    // An id a kept item already has is misuse, not an outcome.
    private void RefuseTaken(Guid id)
    {
        if (_folders.Any(folder => folder.Id.Value == id)
            || _requests.Any(request => request.Id.Value == id))
        {
            throw new ArgumentException($"An item of the id '{id}' is already kept in the collection.", nameof(id));
        }
    }
}
