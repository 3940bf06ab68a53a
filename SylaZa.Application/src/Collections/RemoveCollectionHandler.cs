/*
 * Removes a collection by id in three steps. It confirms the collection is in the catalogue,
 * fetches the secret keys its requests declare, then removes the catalogue entry and deletes each
 * key from the secret store. The keys are fetched while the collection still exists, and secrets
 * are deleted only after the removal succeeds, so losing a race with another removal leaves the
 * secrets untouched.
 */
using SylaZa.Application.Requests;
using SylaZa.Contracts.Collections;
using SylaZa.Domain.Collections;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Storage;

namespace SylaZa.Application.Collections;

/// <summary>
/// Removes a collection and the secrets its requests declared.
/// </summary>
/// <remarks>
/// The catalogue entry goes first; the secrets follow.
/// </remarks>
internal sealed class RemoveCollectionHandler : ICommandHandler<RemoveCollection, CollectionChangeAnswer>
{
    private readonly ICollectionRepository _collections;
    private readonly ICollectionSecrets _secrets;
    /// <summary>
    /// This is the store that holds the secret values; _secrets only supplies the keys to delete
    /// from it.
    /// </summary>
    private readonly ISecretStore _store;

    public RemoveCollectionHandler(ICollectionRepository collections, ICollectionSecrets secrets, ISecretStore store)
    {
        ArgumentNullException.ThrowIfNull(collections);
        ArgumentNullException.ThrowIfNull(secrets);
        ArgumentNullException.ThrowIfNull(store);

        _collections = collections;
        _secrets = secrets;
        _store = store;
    }

    public async Task<CollectionChangeAnswer> HandleAsync(RemoveCollection command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        var stored = await _collections.ListAsync(cancellationToken).ConfigureAwait(false);
        var id = new CollectionId(command.Id);

        // All is true for an empty catalogue as well, so removing from an empty catalogue answers
        // NotFound.
        if (stored.Collections.All(collection => collection.Id != id))
        {
            return NotFound();
        }

        var keys = await _secrets.KeysOfAsync(id, cancellationToken).ConfigureAwait(false);

        // Someone else may have removed it between the two reads.
        if (!await _collections.RemoveAsync(id, cancellationToken).ConfigureAwait(false))
        {
            return NotFound();
        }

        // Keys are deleted one by one. If the store throws, the loop stops after the catalogue
        // entry is already gone.
        foreach (var key in keys)
        {
            await _store.DeleteAsync(key, cancellationToken).ConfigureAwait(false);
        }

        return CollectionChangeAnswer.Done();
    }

    /// <summary>
    /// The same refusal serves both the up-front existence check and the lost race with a
    /// concurrent removal.
    /// </summary>
    private static CollectionChangeAnswer NotFound() => CollectionChangeAnswer.Refused(CollectionRefusal.NotFound);
}
