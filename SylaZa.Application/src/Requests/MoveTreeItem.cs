using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Requests;

namespace SylaZa.Application.Requests;

/// <summary>
/// A request to move a tree item - a request or folder - to a position in a folder, answered with the changed branches on
/// the way.
/// </summary>
public sealed record MoveTreeItem(Guid CollectionId, Guid ItemId, Guid? FolderId, int? Position) : ICommand<TreeChangeAnswer>;

/// <summary>
/// A tree-item-moving request.
/// </summary>
internal sealed class MoveTreeItemHandler(
	ISavedProjectsStore<CollectionDetails> collections,
	ICollectionContentRepository contents) : ICommandHandler<MoveTreeItem, TreeChangeAnswer>
{
	private readonly ContentChange _change = new(collections, contents);

	/// <inheritdoc/>
	public async Task<TreeChangeAnswer> HandleAsync(MoveTreeItem command, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(command);

		// The lambda captures the content it changed and the item's folder beforehand, so the
		// answer can report both the old and new branches.
		CollectionContent? changed = null;
		Guid? before = null;
		TreeChangeAnswer saved = await _change.MakeAsync(
			command.CollectionId,
			content =>
			{
				changed = content;
				before = ContentChange.FolderOf(content, command.ItemId);
				// A null FolderId moves the item to the collection's top level; a null Position is
				// passed on to Move as is.
				return content.Move(command.ItemId, command.FolderId is { } folder ? new FolderId(folder) : null, command.Position);
			},
			created: null,
			cancellationToken).ConfigureAwait(false);
		// changed is assumed to be set here, that is, MakeAsync is taken to have run the change at
		// least once before returning.
		return ContentChange.WithTheBranches(saved, changed!, command.ItemId, [command.ItemId], [before]);
	}
}
