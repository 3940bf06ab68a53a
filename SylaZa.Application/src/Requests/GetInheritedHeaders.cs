/*
 * Lists the headers a request inherits in its collection. It reads the collection content, finds
 * the request's folder, resolves the headers with HeaderInheritance and translates them into
 * contract rows.
 */
using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Requests;

public sealed record GetInheritedHeaders(Guid CollectionId, Guid RequestId) : IQuery<IReadOnlyList<InheritedHeaderRow>>;

internal sealed class GetInheritedHeadersHandler(ICollectionContentRepository contents)
    : IQueryHandler<GetInheritedHeaders, IReadOnlyList<InheritedHeaderRow>>
{
    private readonly ICollectionContentRepository _contents = contents
        ?? throw new ArgumentNullException(nameof(contents));

    public async Task<IReadOnlyList<InheritedHeaderRow>> HandleAsync(GetInheritedHeaders query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var content = (await _contents.ReadAsync(new(query.CollectionId), cancellationToken).ConfigureAwait(false)).Content;
        // If no request matches the id, folder is null and is passed on to HeaderInheritance
        // unchanged.
        var folder = content.Requests.FirstOrDefault(request => request.Id.Value == query.RequestId)?.Folder;

        return RowTranslation.ToContract(Domain.Sending.HeaderInheritance.Of(content, folder));
    }
}
