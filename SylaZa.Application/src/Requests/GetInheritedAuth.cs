/*
 * Resolves the auth a request inherits inside its collection. It reads the collection content,
 * finds the request's folder and passes it to AuthInheritance, then translates the result together
 * with the source folder's id and name.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Requests;

public sealed record GetInheritedAuth(Guid CollectionId, Guid RequestId) : IQuery<SylaZa.Contracts.Requests.InheritedAuthRow>;

internal sealed class GetInheritedAuthHandler(ICollectionContentRepository contents)
    : IQueryHandler<GetInheritedAuth, SylaZa.Contracts.Requests.InheritedAuthRow>
{
    private readonly ICollectionContentRepository _contents = contents
        ?? throw new ArgumentNullException(nameof(contents));

    public async Task<SylaZa.Contracts.Requests.InheritedAuthRow> HandleAsync(GetInheritedAuth query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        var content = (await _contents.ReadAsync(new(query.CollectionId), cancellationToken).ConfigureAwait(false)).Content;
        // An unknown request id leaves folder null, and that null is still passed on to the
        // inheritance lookup.
        var folder = content.Requests.FirstOrDefault(request => request.Id.Value == query.RequestId)?.Folder;

        var auth = Domain.Sending.AuthInheritance.Of(content, folder);

        // The translation is given no secret and is marked as not unread.
        return new SylaZa.Contracts.Requests.InheritedAuthRow
        {
            Auth = AuthTranslation.ToContract(auth.Auth, secret: null, unread: false),
            FolderId = auth.Folder?.Value,
            FolderName = auth.FolderName,
        };
    }
}
