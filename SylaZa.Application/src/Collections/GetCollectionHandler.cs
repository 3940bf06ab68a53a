/*
 * Answers a query for one collection by id. It loads the whole catalogue and looks the id up, and
 * only when the id is found does it read that collection's content to count its requests. An
 * unknown id comes back as a NotFound refusal answer, not an exception, and in that case no
 * content read happens.
 */
using SylaZa.Application.Requests;
using SylaZa.Contracts.Collections;
using SylaZa.Domain.Collections;
using Jalronor.Sdk.Application.Handlers;

namespace SylaZa.Application.Collections;

/// <summary>
/// Finds one collection in the catalogue and counts the requests its file holds.
/// </summary>
internal sealed class GetCollectionHandler : IQueryHandler<GetCollection, CollectionAnswer>
{
    private readonly ICollectionRepository _collections;
    private readonly ICollectionContentRepository _contents;

    public GetCollectionHandler(ICollectionRepository collections, ICollectionContentRepository contents)
    {
        ArgumentNullException.ThrowIfNull(collections);
        ArgumentNullException.ThrowIfNull(contents);

        _collections = collections;
        _contents = contents;
    }

    public async Task<CollectionAnswer> HandleAsync(GetCollection query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var stored = await _collections.ListAsync(cancellationToken).ConfigureAwait(false);
        var id = new CollectionId(query.Id);

        // Takes the first match by id equality, so if the catalogue held duplicates only the first
        // would be reported.
        var found = stored.Collections.FirstOrDefault(collection => collection.Id == id);
        if (found is null)
        {
            return CollectionAnswer.Refused(CollectionTranslation.Refusal(CollectionErrors.NotFound()));
        }

        // The content is looked up by a value built from the same raw id, which ties the catalogue
        // entry to its content file.
        var read = await _contents.ReadAsync(new(id.Value), cancellationToken).ConfigureAwait(false);

        // The summary combines the catalogue entry with the number of requests its content holds.
        return CollectionAnswer.Found(CollectionTranslation.Summarized(found, read.Content.Requests.Count));
    }
}
