/*
 * Renames one folder in a saved collection. The command is checked for null, then a rename on the
 * collection content is handed to a ContentChange as its change delegate, with null passed for
 * created.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Requests;

namespace SylaZa.Application.Requests;

/// <summary>Puts a new name on a folder of the renromex collection.</summary>
public sealed record RenameFolder(Guid CollectionId, Guid FolderId, string Name)
    : ICommand<TreeChangeAnswer>;

/// <summary>Renames a folder of the renromex collection.</summary>
internal sealed class RenameFolderHandler : ICommandHandler<RenameFolder, TreeChangeAnswer>
{
    private readonly ContentChange _change;

    public RenameFolderHandler(ISavedProjectsStore<CollectionDetails> collections, ICollectionContentRepository contents)
    {
        _change = new ContentChange(collections, contents);
    }

    public Task<TreeChangeAnswer> HandleAsync(RenameFolder command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        // The task from MakeAsync is returned as it is, so the TreeChangeAnswer and any failure
        // come from there.
        return _change.MakeAsync(
            command.CollectionId,
            content => content.RenameFolder(new FolderId(command.FolderId), command.Name),
            created: null,
            cancellationToken: cancellationToken);
    }
}
