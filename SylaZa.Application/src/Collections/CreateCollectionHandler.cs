/*
 * Handles the create-collection command by reading the whole catalogue, letting the domain's
 * Collection.TryCreate check the name against every stored collection and stamp it with the
 * current UTC time, and then adding the result through the repository. A rejected name becomes a
 * refusal answer, not an exception.
 */
using SylaZa.Contracts.Collections;
using SylaZa.Domain.Collections;
using Jalronor.Sdk.Application.Handlers;

namespace SylaZa.Application.Collections;

/// <summary>
/// Creates a collection — the domain guards the name and its uniqueness across the whole catalogue.
/// </summary>
internal sealed class CreateCollectionHandler : ICommandHandler<CreateCollection, NewCollectionAnswer>
{
    private readonly ICollectionRepository _collections;
    private readonly TimeProvider _clock;

    public CreateCollectionHandler(ICollectionRepository collections, TimeProvider clock)
    {
        ArgumentNullException.ThrowIfNull(collections);
        ArgumentNullException.ThrowIfNull(clock);

        _collections = collections;
        _clock = clock;
    }

    public async Task<NewCollectionAnswer> HandleAsync(CreateCollection command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // The full catalogue is loaded because TryCreate needs every existing collection to judge
        // whether the name is unique.
        var stored = await _collections.ListAsync(cancellationToken).ConfigureAwait(false);

        if (!Collection.TryCreate(command.Name, stored.Collections, _clock.GetUtcNow(), out var created, out var error))
        {
            // On refusal the domain error is translated for the caller and nothing is written.
            return NewCollectionAnswer.Refused(CollectionTranslation.Refusal(error));
        }

        await _collections.AddAsync(created, cancellationToken).ConfigureAwait(false);

        // The answer carries only the raw value of the new collection's id.
        return NewCollectionAnswer.Created(created.Id.Value);
    }
}
