using SylaZa.Contracts.Requests;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Requests;

/// <summary>
/// Reads and writes one saved collection's content, keeping the collections store's copy of its
/// counts and timestamps in step, so the open dialog and the collection list always agree about
/// the collection.
/// </summary>
/// <remarks>Internal, shared by the save surfaces and the send sequence, who refresh rather than save.</remarks>
internal sealed class SavedCollectionContents(ISavedProjectsStore<CollectionDetails> collections, ICollectionContentRepository contents)
{
    private readonly ISavedProjectsStore<CollectionDetails> _collections = collections ?? throw new ArgumentNullException(nameof(collections));
    private readonly ICollectionContentRepository _contents = contents ?? throw new ArgumentNullException(nameof(contents));

    /// <summary>Whether the collection is one of the saved ones.</summary>
    public async Task<bool> IsSavedAsync(SavedProjectId collection, CancellationToken cancellationToken)
    {
        SavedProjectsReading<CollectionDetails> saved = await _collections.ReadAsync(cancellationToken).ConfigureAwait(false);
        // Matches by id only; the details are not compared.
        return saved.Projects.Any(each => each.Id == collection);
    }

    /// <summary>The collection's content as the content repository records it.</summary>
    public async Task<CollectionContent> ReadAsync(SavedProjectId collection, CancellationToken cancellationToken)
    {
        // Only the content is returned; the rest of the repository's record is discarded.
        return (await _contents.ReadAsync(collection, cancellationToken).ConfigureAwait(false)).Content;
    }

    /// <summary>
    /// Saves the collection's content and refreshes the store's details for it, leaving the
    /// store untouched unless the collection's details actually changed.
    /// </summary>
    public async Task SaveAsync(CollectionContent content, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(content);
        // The content is saved first. If the store update below throws, the file is already
        // written and the list's details stay stale until the next save.
        await _contents.SaveAsync(content, cancellationToken).ConfigureAwait(false);

        // Details are derived from the content just written, so the counts and timestamps match
        // the file.
        CollectionDetails details = CollectionDetails.Of(content);
        // Returning null leaves the store unwritten. This happens both when the collection is not
        // in the store and when its details are unchanged.
        await _collections.UpdateAsync(saved => saved.Any(each => each.Id == content.Id && !each.Details.IsTheSameAs(details))
            ? saved.Select(each => each.Id == content.Id ? each.WithDetails(details) : each).ToList()
            : null, cancellationToken).ConfigureAwait(false);
    }
}
