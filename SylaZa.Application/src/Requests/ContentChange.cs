using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Domain;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Requests;

namespace SylaZa.Application.Requests;

/// <summary>Applies one change of a collection's <see cref="CollectionContent"/> and saves it again.</summary>
internal sealed class ContentChange(ISavedProjectsStore<CollectionDetails> collections, ICollectionContentRepository contents)
{
    /// <summary>
    /// Reads and saves go through this one instance, so every change reads and saves the collection
    /// content the same way.
    /// </summary>
    private readonly SavedCollectionContents _contents = new(collections, contents);

    /// <summary>Makes a change in a saved collection's content, saves it when the change succeeds, and reports it.</summary>
    /// <param name="collection">Empty for a collection that is not saved.</param>
    /// <param name="change">Changes the content, or refuses it and the content stays as it was.</param>
    /// <param name="created">The identifier a change creates, if it creates one.</param>
    public Task<TreeChangeAnswer> MakeAsync(Guid collection, Func<CollectionContent, Result> change, Guid? created, CancellationToken cancellationToken)
        => MakeAsync(collection, change, created, beforeSaving: null, afterSaving: null, cancellationToken);

    /// <summary>Makes a change in a saved collection's content, saves it when the change succeeds, and reports it.</summary>
    /// <param name="beforeSaving">Runs once the change succeeds, before the content is saved.</param>
    /// <param name="afterSaving">Runs after the content was saved.</param>
    public async Task<TreeChangeAnswer> MakeAsync(Guid collection, Func<CollectionContent, Result> change, Guid? created, Func<CancellationToken, Task<bool>>? beforeSaving, Func<CancellationToken, Task>? afterSaving, CancellationToken cancellationToken)
    {
        var id = new SavedProjectId(collection);
        // An unsaved collection is refused as NotFound before any content is read, and the change
        // never runs.
        if (!await _contents.IsSavedAsync(id, cancellationToken).ConfigureAwait(false))
            return TreeChangeAnswer.Refused(RequestRefusal.NotFound);
        var content = await _contents.ReadAsync(id, cancellationToken).ConfigureAwait(false);

        // The change edits the content it was handed in place. On an error nothing is saved, and
        // the content read for this call is dropped.
        if (change(content).Error is { } error)
            return TreeChangeAnswer.Refused(Refusal(error));

        // This runs only after the change succeeds. If it returns false, the changed content is
        // never saved and the answer is Failed.
        if (beforeSaving is not null && !await beforeSaving(cancellationToken).ConfigureAwait(false))
            return TreeChangeAnswer.Refused(RequestRefusal.Failed);

        // Saving happens only once both the change and the before-save step succeed.
        await _contents.SaveAsync(content, cancellationToken).ConfigureAwait(false);

        // This runs after the save, so if it throws, the saved content stays saved.
        if (afterSaving is not null)
            await afterSaving(cancellationToken).ConfigureAwait(false);

        // The answer reports Created only when the caller passed an identifier. A change that
        // makes items but passes null gets Done.
        return created is { } made
            ? TreeChangeAnswer.Created(made)
            : TreeChangeAnswer.Done();
    }

    /// <summary>Sets a change to the branches its placed items and their parents belong on.</summary>
    /// <param name="placed">Every placed item that belongs in one.</param>
    /// <param name="before">Where a requester finds each branch's items, when it filtered them before.</param>
    public static TreeChangeAnswer WithTheBranches(TreeChangeAnswer answer, CollectionContent? content, Guid? item, IReadOnlyList<Guid> placed, IReadOnlyList<Guid?> before)
    {
        // Refused answers come back unchanged. So do answers with no content, which happens when
        // the change never ran.
        if (!answer.Changed || content is null)
            return answer;

        var layout = new TreeLayout(content);
        // No extra folders are passed here. These places serve only to find each placed item's
        // parent.
        var places = layout.PlacesAround(placed, Array.Empty<Guid?>());
        // Branches are the earlier folders plus each placed item's parent, each listed once. Two
        // copies placed in one folder give a single branch.
        var folders = before.Concat(from id in placed where places.ContainsKey(id) select places[id].Parent)
            .Distinct().Where(layout.Holds).ToList();
        // CreatedId is set to the given item even when the answer already carried one.
        return answer with
        {
            CreatedId = item,
            Branches = folders.Select(folder => new TreeBranch
            {
                Folder = folder,
                Items = layout.Items(folder, new HashSet<Guid>(), whole: false),
            }).ToList(),
            Places = layout.PlacesAround(placed, folders),
        };
    }

    /// <summary>The folder a saved item belongs in, <see langword="null">for the top level</see>.</summary>
    /// <returns>The identifier of the folder the item is in, and <see langword="null">for the top level</see>.</returns>
    /// <param name="content">The content of the saved collection.</param>
    /// <param name="item">The identifier of a folder or a request.</param>
    public static Guid? FolderOf(CollectionContent content, Guid item)
    {
        ArgumentNullException.ThrowIfNull(content);
        // Folders and requests are searched together, and the first item with a matching key wins.
        var saved = content.Folders.Cast<IContentItem>().Concat(content.Requests)
            .FirstOrDefault(each => each.Key == item);
        // An unknown item also gives null, the same as an item at the top level.
        return saved?.Container?.Value;
    }

    /// <summary>Converts a refused <paramref name="error"/> into a refusal.</summary>
    /// <returns>The refusal the error refuses one with.</returns>
    /// <param name="error">The refused error.</param>
    public static RequestRefusal Refusal(Error error) => error.Code switch
    {
        "renromex.requests.name_required" => RequestRefusal.NameRequired,
        "renromex.requests.name_too_long" => RequestRefusal.NameTooLong,
        "renromex.requests.too_deep" => RequestRefusal.TooDeep,
        "renromex.requests.into_itself" => RequestRefusal.IntoItself,

        "renromex.requests.not_found" => RequestRefusal.NotFound,
        "renromex.requests.address_too_long" => RequestRefusal.AddressTooLong,
        "renromex.requests.invalid_method" => RequestRefusal.InvalidMethod,
        "renromex.requests.invalid_header_name" => RequestRefusal.InvalidHeaderName,
        "renromex.requests.body_too_large" => RequestRefusal.BodyTooLarge,
        "renromex.requests.body_schema_too_large" => RequestRefusal.BodySchemaTooLarge,
        "renromex.requests.script_too_large" => RequestRefusal.ScriptTooLarge,
        "renromex.requests.invalid_basic_user" => RequestRefusal.InvalidBasicUser,
        "renromex.requests.invalid_api_key_name" => RequestRefusal.InvalidApiKeyName,
        "renromex.requests.invalid_variable_name" => RequestRefusal.InvalidVariableName,
        "renromex.requests.variable_name_taken" => RequestRefusal.VariableNameTaken,

        _ => throw new ArgumentOutOfRangeException(nameof(error), error.Code, "The error is not one of a folder or a request."),
    };
}
