/*
 * Renames a collection by id. It loads the catalogue, finds the collection, asks the domain's
 * TryRename for a renamed collection checked against the stored ones, and writes that back with
 * ReplaceAsync. Every failure path returns a refusal answer instead of throwing: an unknown id, a
 * name the domain rejects, or a collection that vanished before the replace.
 */
using SylaZa.Contracts.Collections;
using SylaZa.Domain.Collections;
using Jalronor.Sdk.Application.Handlers;

namespace SylaZa.Application.Collections;

/// <summary>Renames a collection — the guarded name, and the uniqueness the domain checks not including the collection's own.</summary>
internal sealed class RenameCollectionHandler : ICommandHandler<RenameCollection, CollectionChangeAnswer>
{
    private readonly ICollectionRepository _collections;

    public RenameCollectionHandler(ICollectionRepository collections)
    {
        ArgumentNullException.ThrowIfNull(collections);

        _collections = collections;
    }

    public async Task<CollectionChangeAnswer> HandleAsync(RenameCollection command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // The whole catalogue is needed both to find the collection and to let the domain test the
        // new name against the others.
        var stored = await _collections.ListAsync(cancellationToken).ConfigureAwait(false);

        var id = new CollectionId(command.Id);
        var found = stored.Collections.FirstOrDefault(collection => collection.Id == id);
        if (found is null)
        {
            // This is the same NotFound refusal given when the later replace finds nothing to
            // replace.
            return CollectionChangeAnswer.Refused(CollectionRefusal.NotFound);
        }

        // The full stored list is passed in, and a rejected name is translated into a refusal with
        // nothing written.
        if (!found.TryRename(command.Name, stored.Collections, out var renamed, out var error))
        {
            return CollectionChangeAnswer.Refused(CollectionTranslation.Refusal(error));
        }

        // Fails only if the collection was removed since it was read.
        return await _collections.ReplaceAsync(renamed, cancellationToken).ConfigureAwait(false)
            ? CollectionChangeAnswer.Done()
            : CollectionChangeAnswer.Refused(CollectionRefusal.NotFound);
    }
}
