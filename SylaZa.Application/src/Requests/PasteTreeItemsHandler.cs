using SylaZa.Application.GraphQl;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Domain;

namespace SylaZa.Application.Requests;

/// <summary>
///     Pastes copied or cut folders and requests into the collection tree.
/// </summary>
internal sealed class PasteTreeItemsHandler(
	ISavedProjectsStore<CollectionDetails> collections,
	ICollectionContentRepository contents,
	SavedProjectSecrets secrets,
	GraphQlSchemas schemas)
	: ICommandHandler<PasteTreeItems, TreeChangeAnswer>
{
	private readonly ContentChange _change = new(collections, contents);
	private readonly SavedCollectionContents _contents = new(collections, contents);
	private readonly ItemSecrets _secrets = new(secrets, schemas);

	/// <summary>
	///     Pastes the items: moved or copied within one collection, or transferred
	///     between two collections.
	/// </summary>
	/// <param name="command">The command to put into effect.</param>
	/// <param name="cancellationToken">The token that signals cancellation.</param>
	/// <returns>
	///     The folder or request afterwards, with its breadcrumb, that the UI
	///     reveals, or a refusal.
	/// </returns>
	public Task<TreeChangeAnswer> HandleAsync(PasteTreeItems command,
		CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(command);
		ArgumentNullException.ThrowIfNull(command.ItemIds);
		var folder = command.FolderId is { } id
			? new FolderId(id)
			: (FolderId?)null;
		// A paste between two collections always goes through the transfer, even for a cut; only
		// within one collection does a cut become a move.
		var same = command.FromCollectionId == command.CollectionId;
		return same
			? command.Cut ? this.MoveAsync(command, folder, cancellationToken)
				: this.CopyAsync(command, folder, cancellationToken)
			: this.BetweenCollectionsAsync(command, folder, cancellationToken);
	}

	/// <summary>
	///     Moves the items to another folder within the same collection.
	/// </summary>
	/// <param name="command">The command for the paste.</param>
	/// <param name="folder">The folder to move them into, or <c>null</c>.</param>
	/// <param name="cancellationToken">The token that signals cancellation.</param>
	/// <returns>The result of the move.</returns>
	private async Task<TreeChangeAnswer> MoveAsync(PasteTreeItems command, FolderId? folder,
		CancellationToken cancellationToken)
	{
		// Where each item is now, captured before the move, so that the branches
		// of the old parents are reported as affected as well.
		CollectionContent? changed = null;
		var before = Array.Empty<Guid?>();
		var answer = await this._change.MakeAsync(command.CollectionId,
				content =>
				{
					changed = content;
					before = command.ItemIds
						.Select(item => ContentChange.FolderOf(content, item))
						.ToArray();
					// FirstOrDefault stops at the first failing move, so the items after it are
					// not attempted, while the ones before it have already moved in this content.
					return command.ItemIds
					           .Select(item => content.Move(item, folder, null))
					           .FirstOrDefault(result => result.IsFailure) ??
					       Result.Success();
				}, created: null, cancellationToken: cancellationToken)
			.ConfigureAwait(false);
		// The first pasted item is the one the UI reveals; the captured old parents let their
		// branches be reported as affected too.
		return ContentChange.WithTheBranches(answer, changed,
			command.ItemIds.FirstOrDefault(), command.ItemIds, before);
	}

	/// <summary>
	///     Copies the items to another folder within the same collection, fresh URLs
	///     and copies of the secrets included.
	/// </summary>
	/// <param name="command">The command for the paste.</param>
	/// <param name="folder">The folder to copy them into, or <c>null</c>.</param>
	/// <param name="cancellationToken">The token that signals cancellation.</param>
	/// <returns>The result of the copy.</returns>
	private async Task<TreeChangeAnswer> CopyAsync(PasteTreeItems command, FolderId? folder,
		CancellationToken cancellationToken)
	{
		// Within one collection the secrets stay in that one project, under new
		// identities, so the paste saves their copies along with the content that
		// points at them.
		var collection = new SavedProjectId(command.CollectionId);
		// Each copy gets a new version-7 identity, so the identities made by one paste are ordered
		// by the time they were made.
		var copies = new ItemCopies(Guid.CreateVersion7);
		CollectionContent? changed = null;
		var answer = await this._change.MakeAsync(command.CollectionId,
				content =>
				{
					changed = content;
					return content.Paste(content, command.ItemIds, folder, copies);
				}, null, cancelling
					=> this._secrets.CopyAsync(collection, collection, copies.Made, cancelling),
				null, cancellationToken).ConfigureAwait(false);
		// The originals stay where they are, so no old parents need reporting; only the new
		// top-level copies count.
		return ContentChange.WithTheBranches(answer, changed,
			copies.Tops.FirstOrDefault(), copies.Tops, Array.Empty<Guid?>());
	}

	/// <summary>
	///     Pastes between two different collections: the items, together with the
	///     copies of their secrets, are put into the other collection, and cut ones
	///     are removed from their own. Where either collection is not saved, or the
	///     content or the secrets refuse the paste, the paste is refused.
	/// </summary>
	/// <param name="command">The command for the paste.</param>
	/// <param name="folder">The folder to put the items into, or <c>null</c>.</param>
	/// <param name="cancellationToken">The token that signals cancellation.</param>
	/// <returns>The result of the transfer.</returns>
	private async Task<TreeChangeAnswer> BetweenCollectionsAsync(PasteTreeItems command,
		FolderId? folder, CancellationToken cancellationToken)
	{
		var from = new SavedProjectId(command.FromCollectionId);
		var to = new SavedProjectId(command.CollectionId);
		// Both collections are checked before either is read, so an unsaved one refuses the paste
		// before anything changes.
		if (!await this._contents.IsSavedAsync(from, cancellationToken).ConfigureAwait(false) ||
		    !await this._contents.IsSavedAsync(to, cancellationToken).ConfigureAwait(false))
		{
			return TreeChangeAnswer.Refused(RequestRefusal.StoreUnavailable);
		}

		var source = await this._contents.ReadAsync(from, cancellationToken)
			.ConfigureAwait(false);
		var target = await this._contents.ReadAsync(to, cancellationToken).ConfigureAwait(false);
		var copies = new ItemCopies(Guid.CreateVersion7);
		// The paste first happens only in the target read into memory, so a refusal here leaves
		// both stored collections as they were.
		var error = target.Paste(source, command.ItemIds, folder, copies).Error;
		if (error is not null)
		{
			return TreeChangeAnswer.Refused(ContentChange.Refusal(error));
		}

		// The secrets are copied before the target is saved, so a failed copy never leaves saved
		// content pointing at secrets that do not exist.
		if (!await this._secrets.CopyAsync(from, to, copies.Made, cancellationToken)
			    .ConfigureAwait(false))
		{
			return TreeChangeAnswer.Refused(RequestRefusal.SecretStoreRefused);
		}

		// The target is saved before a cut removes anything from the source, so a failure in
		// between leaves the items in both collections rather than in neither.
		await this._contents.SaveAsync(target, cancellationToken).ConfigureAwait(false);
		if (command.Cut)
		{
			foreach (var item in command.ItemIds)
			{
				// Any identity that is not one of the source's folders is taken to be a request.
				if (source.Folders.Any(each => each.Id.Value == item))
				{
					source.RemoveFolder(new FolderId(item));
				}
				else
				{
					source.RemoveRequest(new RequestId(item));
				}
			}

			await this._contents.SaveAsync(source, cancellationToken).ConfigureAwait(false);
			// The originals' secrets are forgotten only after the source has been saved without
			// the items that used them.
			await this._secrets.ForgetTheOriginalsAsync(from, copies.Made, cancellationToken)
				.ConfigureAwait(false);
		}

		return ContentChange.WithTheBranches(TreeChangeAnswer.Done(), target,
			copies.Tops.FirstOrDefault(), copies.Tops, Array.Empty<Guid?>());
	}
}
