/*
 * Reads a collection's stored content and lays it out as a tree. Items are opened only where the
 * caller's expanded set says so, unless the whole tree is asked for. The answer also carries the
 * tree's places and where an unreadable stored file was moved aside.
 */
using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Requests;

internal sealed class GetCollectionTreeHandler : IQueryHandler<GetCollectionTree, CollectionTree>
{
    private readonly ICollectionContentRepository _contents;

    public GetCollectionTreeHandler(ICollectionContentRepository contents)
    {
        ArgumentNullException.ThrowIfNull(contents);

        _contents = contents;
    }

    public async Task<CollectionTree> HandleAsync(GetCollectionTree query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        // A null expanded set is rejected up front, before any read or layout work.
        ArgumentNullException.ThrowIfNull(query.Expanded);

        StoredContent stored = await _contents.ReadAsync(new SavedProjectId(query.CollectionId), cancellationToken)
                                              .ConfigureAwait(false);

        TreeLayout tree = new(stored.Content);

        return new CollectionTree
        {
            Items = tree.Items(null, query.Expanded, query.Whole),
            Places = tree.Places(),
            UnreadableFileMovedTo = stored.MovedAside
        };
    }
}
