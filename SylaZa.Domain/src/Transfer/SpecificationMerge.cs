/*
 * Applies a specification diff to a collection's content. Changed operations whose key is in the
 * chosen set are merged into their existing requests, and chosen added operations become new
 * requests. Every removed operation is either deleted, when chosen, or moved into a root folder.
 * Apply runs these steps in that order and returns the first error, without undoing edits already
 * made to the content. Once every step succeeds, it updates the base-URL variable and relinks the
 * specification with a rebuilt operation map. The four id lists record what was done and are never
 * cleared, so they accumulate over repeated Apply calls on one instance.
 */
using SylaZa.Domain.Environments;
using SylaZa.Domain.Requests;
using HttpMethod = SylaZa.Domain.Requests.HttpMethod;
using Jalronor.Sdk.Domain;
using Jalronor.Sdk.Domain.Identifiers;

namespace SylaZa.Domain.Transfer;

public sealed class SpecificationMerge
{
    /// <summary>
    /// Name of the scope variable that Follow rewrites when the specification's base URL changes.
    /// </summary>
    public const string BaseUrl = "baseUrl";

    private readonly CollectionContent _content;
    private readonly List<RequestId> _changed = [];
    private readonly List<RequestId> _removed = [];
    private readonly List<RequestId> _added = [];
    private readonly List<RequestId> _moved = [];

    public SpecificationMerge(CollectionContent content)
    {
        ArgumentNullException.ThrowIfNull(content);

        _content = content;
    }

    public IReadOnlyList<RequestId> Changed => _changed;

    public IReadOnlyList<RequestId> Added => _added;

    public IReadOnlyList<RequestId> Removed => _removed;

    public IReadOnlyList<RequestId> Moved => _moved;

    public Result Apply(
        SpecificationDiff diff,
        IReadOnlySet<string> chosen,
        string removedFolderName,
        string hash,
        string? baseUrl,
        DateTimeOffset at
    )
    {
        ArgumentNullException.ThrowIfNull(diff);
        ArgumentNullException.ThrowIfNull(chosen);
        ArgumentNullException.ThrowIfNull(removedFolderName);
        ArgumentNullException.ThrowIfNull(hash);

        SpecificationSource specification =
            _content.Specification
                ?? throw new InvalidOperationException("The collection follows no specification.");
        // Starts from the stored mappings but drops any whose request no longer exists in the
        // content.
        Dictionary<RequestId, SpecifiedOperation> operations = specification
            .Operations.Where(each => _content.Requests.Any(request => request.Id == each.Key))
            .ToDictionary(each => each.Key, each => each.Value);

        // Matching is by the new key, so a changed operation is merged only when its After key was
        // chosen.
        foreach (
            ChangedOperation change in diff.Changed.Where(change =>
                chosen.Contains(change.After.Key)
            )
        )
        {
            Error? error = Merge(change).Error;
            if (error is not null)
                return Result.Failure(error);

            operations[change.Request] = change.After.Operation;
            _changed.Add(change.Request);
        }

        foreach (SpecifiedRequest added in diff.Added.Where(added => chosen.Contains(added.Key)))
        {
            RequestId id = Identifier.New<RequestId>();
            Error? error = Create(id, added).Error;
            if (error is not null)
                return Result.Failure(error);

            operations[id] = added.Operation;
            _added.Add(id);
        }

        // Removed operations are never skipped: the chosen flag only decides between deleting the
        // request and moving it into removedFolderName.
        foreach (RemovedOperation removed in diff.Removed)
        {
            Error? error = Remove(
                    removed,
                    chosen.Contains(removed.Before.Key),
                    removedFolderName
                )
                .Error;
            if (error is not null)
                return Result.Failure(error);

            // The mapping is dropped in both cases, so a request that was moved rather than
            // deleted no longer follows the specification.
            operations.Remove(removed.Request);
        }

        Error? followed = Follow(specification.BaseUrl, baseUrl).Error;
        if (followed is not null)
            return Result.Failure(followed);

        // Removals do not count here because they are always handled. If any added or changed item
        // was left unchosen, the old hash is kept.
        bool completed =
            diff.Added.All(added => chosen.Contains(added.Key))
            && diff.Changed.All(change => chosen.Contains(change.After.Key));

        _content.LinkSpecification(
            specification with
            {
                SyncedAt = at,
                Hash = completed ? hash : specification.Hash,
                BaseUrl = baseUrl ?? specification.BaseUrl,
                Operations = operations,
            }
        );

        return Result.Success();
    }

    /// <summary>
    /// Performs a three-way merge of a changed operation into its request. Parameters and headers
    /// go through Rows. The path is rewritten only when the specification's URL changed. Method and
    /// body schema take the new value only when the specification changed them, so local edits
    /// otherwise survive. Path values keep every existing entry and add only new names.
    /// </summary>
    private Result Merge(ChangedOperation change)
    {
        ApiRequest? request = _content.Requests.FirstOrDefault(request =>
            request.Id == change.Request
        );
        if (request is null)
            return Result.Failure(RequestErrors.NotFound());

        SpecifiedOperation before = change.Before;
        SpecifiedRequest after = change.After;

        List<KeyValueEntry> parameters = Rows(
            SpecifiedOperation.ParametersOf(request),
            before.Query,
            after.Parameters,
            StringComparer.Ordinal
        );
        List<KeyValueEntry> headers = Rows(
            request.Headers,
            before.Headers,
            after.Headers,
            StringComparer.OrdinalIgnoreCase
        );
        string? path = string.Equals(before.Url, after.Operation.Url, StringComparison.Ordinal)
            ? SpecifiedOperation.WithoutQuery(request.Url)
            : AtTheNewPath(
                SpecifiedOperation.WithoutQuery(request.Url),
                before.Url,
                after.Operation.Url
            );
        // A request whose URL has no query string keeps the bare path; merged parameters are not
        // written into it.
        string url =
            QueryString.Split(request.Url).Query is null
                ? path
                : QueryString.Write(path, parameters);
        HttpMethod method = string.Equals(
            before.Method,
            after.Method.Name,
            StringComparison.Ordinal
        )
            ? request.Method
            : after.Method;
        string schema = string.Equals(
            before.BodySchema,
            after.Operation.BodySchema,
            StringComparison.Ordinal
        )
            ? request.BodySchema
            : after.BodySchema;
        List<PathValue> values =
        [
            .. request.PathValues,
            .. after.PathValues.Where(value =>
                request.PathValues.All(kept => kept.Name != value.Name)
            ),
        ];

        return _content.EditRequest(
            request.Id,
            method,
            url,
            parameters,
            headers,
            request.Body,
            request.Auth,
            request.Assertions,
            values,
            schema
        );
    }

    /// <summary>
    /// Replaces the old operation path at the end of the address, ignoring trailing slashes, so the
    /// prefix before it is kept. Example: address "{{baseUrl}}/pets/", path "/pets", now "/animals"
    /// trims to "{{baseUrl}}/pets", cuts 5 characters and gives "{{baseUrl}}/animals". When the
    /// suffix does not match, the whole new specification URL is used instead.
    /// </summary>
    private static string AtTheNewPath(string address, string before, string after)
    {
        string path = SpecifiedOperation.OperationPathOf(before);
        string now = SpecifiedOperation.OperationPathOf(after);

        if (!address.TrimEnd('/').EndsWith(path, StringComparison.Ordinal))
            return after;

        string trimmed = address.TrimEnd('/');
        int length = path.Length;

        return trimmed[..^length] + now;
    }

    /// <summary>
    /// Replaces one list of entries with the other while keeping what only this collection has,
    /// where the two agree only when the names match under <paramref name="comparer"/>.
    /// </summary>
    private static List<KeyValueEntry> Rows(
        IReadOnlyList<KeyValueEntry> rows,
        IReadOnlyList<string> before,
        IReadOnlyList<KeyValueEntry> after,
        StringComparer comparer
    )
    {
        // A row survives if the old specification did not define it, which makes it the
        // collection's own, or if the new one still does. New rows are appended only when their
        // name is new to the specification and not already present. Example: rows {a,x}, before
        // {a,b}, after {a,c} gives a, x, c. Existing rows keep their local values, and a row the
        // user deleted is not restored.
        HashSet<string> now = after.Select(row => row.Name).ToHashSet(comparer);
        List<KeyValueEntry> kept = rows
            .Where(row =>
                !before.Contains(row.Name, comparer) || now.Contains(row.Name)
            )
            .ToList();

        kept.AddRange(
            after.Where(row =>
                !before.Contains(row.Name, comparer)
                && kept.All(each => !comparer.Equals(each.Name, row.Name))
            )
        );

        return kept;
    }

    /// <summary>
    /// Ensures the named root folder exists, places the new request there or at the root, then
    /// fills every field from the specification.
    /// </summary>
    private Result Create(RequestId id, SpecifiedRequest added)
    {
        FolderId? folder = null;

        if (added.Folder is { } name)
        {
            Error? error = FolderAtTheRoot(name).Error;
            if (error is not null)
                return Result.Failure(error);

            // Looked up again after FolderAtTheRoot so that a folder created there is found.
            folder = FolderNamed(name);
        }

        Error? created = _content.CreateRequest(id, added.Name, folder).Error;
        if (created is not null)
            return Result.Failure(created);

        return _content.EditRequest(
            id,
            added.Method,
            added.Url,
            added.Parameters,
            added.Headers,
            added.Body,
            added.Auth,
            added.Assertions,
            added.PathValues,
            added.BodySchema
        );
    }

    /// <summary>
    /// Records the id before the content call, so it stays in the list even when that call fails.
    /// </summary>
    private Result Remove(RemovedOperation removed, bool remove, string folderName)
    {
        if (remove)
        {
            _removed.Add(removed.Request);
            return _content.RemoveRequest(removed.Request);
        }

        Error? error = FolderAtTheRoot(folderName).Error;
        if (error is not null)
            return Result.Failure(error);

        _moved.Add(removed.Request);
        return _content.Move(removed.Request.Value, FolderNamed(folderName), null);
    }

    private Result Follow(string? before, string? now)
    {
        ScopeSettings settings = _content.Settings;
        Variable? variable = null;

        if (
            before is not null
            && now is not null
            && before != now
            && (variable = settings.Variables.FirstOrDefault(s => s.Name == BaseUrl)) is not null
            && !variable.Secret
            && variable.Value == before
        )
        {
            return _content.EditScopeSettings(
                null,
                settings with
                {
                    Variables = new List<Variable>(
                        settings.Variables.Select(each => each == variable ? each with { Value = now } : each)
                    ),
                }
            );
        }

        return Result.Success();
    }

    /// <summary>
    /// Creates the folder at the root only when no root folder matches, so repeated calls reuse one
    /// folder.
    /// </summary>
    private Result FolderAtTheRoot(string name)
    {
        FolderId? folder = FolderNamed(name);

        return folder is null
            ? _content.CreateFolder(Identifier.New<FolderId>(), name, null)
            : Result.Success();
    }

    /// <summary>
    /// Compares against the trimmed name without regard to case and takes the first root folder
    /// that matches.
    /// </summary>
    private FolderId? FolderNamed(string name) =>
        _content
            .ChildrenOf(null)
            .OfType<Folder>()
            .FirstOrDefault(folder =>
                string.Equals(folder.Name, name.Trim(), StringComparison.OrdinalIgnoreCase)
            )
            ?.Id;
}
