/*
 * Lists every catalogued collection, sorted by name under the current culture and ignoring case,
 * and summarises each with the count of requests in its content file. The content reads are
 * awaited one at a time in sort order, so a call costs one content read per collection. The answer
 * also passes on StoredCollections.MovedAside, where the catalogue store reported moving an
 * unreadable file.
 */
using SylaZa.Application.Requests;
using SylaZa.Contracts.Collections;
using SylaZa.Domain.Collections;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Collections;

/// <summary>Every collection the catalogue holds, in name order.</summary>
public sealed record ListCollections : IQuery<SavedCollections>;

internal sealed class ListCollectionsHandler : IQueryHandler<ListCollections, SavedCollections>
{
    private readonly ICollectionRepository _collections;
    private readonly ICollectionContentRepository _contents;

    public ListCollectionsHandler(ICollectionRepository collections, ICollectionContentRepository contents)
    {
        ArgumentNullException.ThrowIfNull(collections);
        ArgumentNullException.ThrowIfNull(contents);

        _collections = collections;
        _contents = contents;
    }

    public async Task<SavedCollections> HandleAsync(ListCollections query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var stored = await _collections.ListAsync(cancellationToken).ConfigureAwait(false);

        // By the current culture, ignoring case.
        var byName = StringComparer.Create(System.Globalization.CultureInfo.CurrentCulture, ignoreCase: true);

        // The capacity is the catalogue size, since each stored collection yields exactly one
        // summary.
        var summaries = new List<CollectionSummary>(stored.Collections.Count);

        // The order depends on the current culture. For example, "alpha" and "Beta" sort as alpha
        // then Beta here, whereas an ordinal comparison would put Beta first because 'B' is below
        // 'a'.
        foreach (var collection in stored.Collections.OrderBy(collection => collection.Name.Value, byName))
        {
            summaries.Add(CollectionTranslation.Summarized(collection, await RequestsOfAsync(collection.Id, cancellationToken).ConfigureAwait(false)));
        }

        // MovedAside is passed through unchanged from the listing read.
        return new SavedCollections
        {
            Collections = summaries,
            UnreadableFileMovedTo = stored.MovedAside,
        };
    }

    /// <summary>
    /// Reads one collection's content and returns how many requests it holds. It is used to fill in
    /// each summary's count.
    /// </summary>
    private async Task<int> RequestsOfAsync(CollectionId collection, CancellationToken cancellationToken)
    {
        var read = await _contents.ReadAsync(new(collection.Value), cancellationToken).ConfigureAwait(false);

        return read.Content.Requests.Count;
    }
}
