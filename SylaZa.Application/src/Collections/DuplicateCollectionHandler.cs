using SylaZa.Application.Requests;
using SylaZa.Contracts.Collections;
using SylaZa.Domain.Collections;

using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Collections;

/// <summary>
/// Handles <see cref="DuplicateCollection"/> by saving a copy of a saved <see cref="CollectionDetails"/>
/// and with it a copy of everything the collection keeps within itself.
/// </summary>
/// <remarks>
/// <para>
/// The copy is made through the command that already carries the section's own rules of duplication,
/// so nothing here knows what the section keeps or how it names a copy of itself; an instance with no
/// saved copy answers <see cref="NewCollectionAnswer.Refused(CollectionRefusal)"/> rather than raising
/// an error.
/// </para>
/// <para>
/// A copy that cannot take the rest with it is taken away again rather than left behind as a collection
/// that opens without what it was duplicated together with.
/// </para>
/// </remarks>
internal sealed class DuplicateCollectionHandler : ICommandHandler<DuplicateCollection, NewCollectionAnswer>
{
    private readonly ICommandHandler<DuplicateSavedProject<CollectionDetails>, SavedProject<CollectionDetails>> _duplicate;
    private readonly ICommandHandler<RemoveSavedProject<CollectionDetails>> _remove;
    private readonly ICollectionContentRepository _contents;

    public DuplicateCollectionHandler(ICommandHandler<DuplicateSavedProject<CollectionDetails>, SavedProject<CollectionDetails>> duplicate,
                                      ICommandHandler<RemoveSavedProject<CollectionDetails>> remove,
                                      ICollectionContentRepository contents)
    {
        ArgumentNullException.ThrowIfNull(duplicate);
        ArgumentNullException.ThrowIfNull(remove);
        ArgumentNullException.ThrowIfNull(contents);

        _duplicate = duplicate;
        _remove = remove;
        _contents = contents;
    }

    /// <inheritdoc />
    public async Task<NewCollectionAnswer> HandleAsync(DuplicateCollection command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // A null copy means the section refused to duplicate; it is answered as NameTaken, so
        // the caller gets a refusal rather than an exception.
        var copy = await _duplicate.HandleAsync(new(command.Id), cancellationToken).ConfigureAwait(false);
        if (copy is null)
        {
            return NewCollectionAnswer.Refused(CollectionRefusal.NameTaken);
        }

        try
        {
            // The content is read by the original's identifier and saved under the copy's, so the
            // original's stored content is never changed here.
            var original = await _contents.ReadAsync(new(command.Id), cancellationToken).ConfigureAwait(false);

            await _contents.SaveAsync(original.Content.CopiedAs(copy.Id), cancellationToken).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // Removal runs with no cancellation token so that a cancelled copy is still taken
            // away; a failure here replaces the original exception.
            await _remove.HandleAsync(new(copy.Id.Value), CancellationToken.None).ConfigureAwait(false);

            // The original failure is rethrown after the copy is gone, so the caller never
            // receives a Created answer for a half-made copy.
            throw;
        }

        return NewCollectionAnswer.Created(copy.Id.Value);
    }
}
