using System.Globalization;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;
using SylaZa.Contracts.Requests;
using SylaZa.Application.GraphQl;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Requests;

namespace SylaZa.Application.Requests;

/// <summary>Makes copies of a folder or a request—and of their children, for a folder—in the same place as the original.</summary>
/// <param name="CollectionId">The identifier of the saved collection.</param>
/// <param name="ItemId">The identifier of the folder or the request.</param>
/// <param name="Names">Names every folder and every request gets, the ones still free.</param>
public sealed record DuplicateTreeItem(Guid CollectionId, Guid ItemId, CopyNames Names) : ICommand<TreeChangeAnswer>;

internal sealed class DuplicateTreeItemHandler(ISavedProjectsStore<CollectionDetails> collections, ICollectionContentRepository contents, SavedProjectSecrets secrets, GraphQlSchemas schemas) : ICommandHandler<DuplicateTreeItem, TreeChangeAnswer>
{
    private readonly ContentChange _change = new(collections, contents);
    private readonly ItemSecrets _secrets = new(secrets, schemas);

    public async Task<TreeChangeAnswer> HandleAsync(DuplicateTreeItem command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        ArgumentNullException.ThrowIfNull(command.Names);

        var collection = new SavedProjectId(command.CollectionId);
        // Copies get version 7 GUIDs. The duplication fills in which items it made and which
        // copies sit at the top.
        var copies = new ItemCopies(Guid.CreateVersion7);
        // This stays null when the collection is not saved, and then the answer is returned
        // without branches.
        CollectionContent? changed = null;
        // Secrets of every copy are copied within the same collection before saving. If that
        // returns false, nothing is saved. No created identifier is passed here because it is set
        // afterwards.
        var answer = await _change.MakeAsync(command.CollectionId, content =>
        {
            changed = content;
            // Copy 1 is named with First and later copies with Numbered. Placeholder 0 is the
            // original name and 1 is the copy number, formatted in the current culture.
            return content.Duplicate(command.ItemId, (name, copy) => NameOf(command.Names, name, copy), copies);
        }, null, cancelling => _secrets.CopyAsync(collection, collection, copies.Made, cancelling), null, cancellationToken).ConfigureAwait(false);

        // The first top copy becomes CreatedId. No earlier folders are given, so the branches are
        // only the parents of the top copies.
        return ContentChange.WithTheBranches(
            answer, changed, copies.Tops.FirstOrDefault(), copies.Tops, []);
    }

    /// <summary>The name a copy of a request or a folder is made with.</summary>
    private static string NameOf(CopyNames names, string name, int copy)
        => string.Format(
            CultureInfo.CurrentCulture, copy == 1 ? names.First : names.Numbered, name, copy);
}
