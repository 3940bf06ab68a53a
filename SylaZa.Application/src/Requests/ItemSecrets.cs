using System.Linq;
using Jalronor.Sdk.Desktop.Projects;
using SylaZa.Application.GraphQl;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Requests;

namespace SylaZa.Application.Requests;

/// <summary>
/// Handling of the secrets and GraphQL schema configurations of items in request collections.
/// </summary>
internal sealed class ItemSecrets(SavedProjectSecrets secrets, GraphQlSchemas schemas)
{
	private readonly SavedProjectSecrets _secrets = secrets ?? throw new ArgumentNullException(nameof(secrets));
	private readonly GraphQlSchemas _schemas = schemas ?? throw new ArgumentNullException(nameof(schemas));

	/// <summary>
	/// Copies the secrets and GraphQL schema configurations of copied items from one request collection to another. Doesn't
	/// address whether the items themselves could be copied, that's the caller's business.
	/// </summary>
	/// <param name="from">The request collection identifier of the original items.</param>
	/// <param name="to">The request collection identifier to copy the items into.</param>
	/// <param name="copies">The copies, by original and copy item identifier.</param>
	/// <param name="cancellationToken">The cancellation token.</param>
	/// <returns>True if the copy worked out, false if a secret's value couldn't be read or written, in which case the copy
	/// is incomplete.</returns>
	public async Task<bool> CopyAsync(
		SavedProjectId from,
		SavedProjectId to,
		IReadOnlyList<ItemCopy> copies,
		CancellationToken cancellationToken)
	{
		foreach (ItemCopy copy in copies)
		{
			// NamesOf gives the same names in the same order for the original and the copy, so
			// zipping pairs each original secret with its copy's name; a request pairs two names,
			// a folder three.
			foreach ((string original, string made) in NamesOf(copy.Original, copy.IsFolder).Zip(NamesOf(copy.Copy, copy.IsFolder)))
			{
				(bool ok, string value) = await SecretAccess.ReadAsync(_secrets, from, original, cancellationToken).ConfigureAwait(false);
				// A failed read stops the copy; an empty value is skipped rather than written, so
				// only a write that was tried can fail it.
				if (!ok || (value.Length > 0 && !await SecretAccess.WriteAsync(_secrets, to, made, value, cancellationToken).ConfigureAwait(false)))
				{
					// Returns at the first failure, leaving items and names already written in
					// place and later ones uncopied.
					return false;
				}
			}

			// Only requests carry a GraphQL schema configuration; folders have secrets only.
			if (!copy.IsFolder)
			{
				// The schema copy's outcome isn't checked, so it doesn't affect the returned
				// result.
				await _schemas.CopyAsync(from, new RequestId(copy.Original), to, new RequestId(copy.Copy), cancellationToken).ConfigureAwait(false);
			}
		}

		return true;
	}

	/// <summary>
	/// Deletes the secrets and GraphQL schema configurations of the original items of copied items in a request collection.
	/// </summary>
	/// <param name="collection">The request collection identifier.</param>
	/// <param name="copies">The copies.</param>
	/// <param name="cancellationToken">The cancellation token.</param>
	public async Task ForgetTheOriginalsAsync(SavedProjectId collection, IReadOnlyList<ItemCopy> copies, CancellationToken cancellationToken)
	{
		foreach (ItemCopy copy in copies)
		{
			// Deletes every name whether or not a secret was ever stored under it.
			foreach (string name in NamesOf(copy.Original, copy.IsFolder))
			{
				await SecretAccess.DeleteAsync(_secrets, collection, name, cancellationToken).ConfigureAwait(false);
			}

			if (!copy.IsFolder)
			{
				await _schemas.ForgetAsync(collection, new RequestId(copy.Original), cancellationToken).ConfigureAwait(false);
			}
		}
	}

	/// <summary>
	/// The names of an item's secrets: an authorization credential and authorization token of a request; a scope secret,
	/// scope authorization credential and scope authorization token of a folder.
	/// </summary>
	/// <param name="item">The item identifier.</param>
	/// <param name="isFolder">Whether the item is a folder.</param>
	/// <returns>The names.</returns>
	private static string[] NamesOf(Guid item, bool isFolder)
	{
		if (!isFolder)
		{
			return [CollectionDetails.AuthSecretOf(new RequestId(item)), CollectionDetails.AuthTokenSecretOf(new RequestId(item))];
		}

		FolderId folder = new(item);
		return [CollectionDetails.ScopeSecretOf(folder), CollectionDetails.ScopeAuthSecretOf(folder), CollectionDetails.ScopeAuthTokenSecretOf(folder)];
	}
}
