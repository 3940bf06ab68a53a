/*
 * Answers a GetRequest query by reading the collection's stored content, picking the request whose
 * id matches, and translating it to its contract form with its auth secret. An unknown request id
 * yields an empty RequestAnswer. The secret is read only when the request's auth keeps one; when
 * that read reports false, the request is still returned and marked unread.
 */
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Collections;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.OAuth.Tokens;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Requests;

/// <summary>A saved request, looked up by its collection and identity.</summary>
/// <param name="CollectionId">The collection holding the request.</param>
/// <param name="RequestId">The requested request.</param>
public sealed record GetRequest(Guid CollectionId, Guid RequestId) : IQuery<RequestAnswer>;

internal sealed class GetRequestHandler : IQueryHandler<GetRequest, RequestAnswer>
{
    private readonly ICollectionContentRepository _contents;
    private readonly SavedProjectSecrets _secrets;

    public GetRequestHandler(ICollectionContentRepository contents, SavedProjectSecrets secrets)
    {
        ArgumentNullException.ThrowIfNull(contents);
        ArgumentNullException.ThrowIfNull(secrets);

        _contents = contents;
        _secrets = secrets;
    }

    public async Task<RequestAnswer> HandleAsync(GetRequest query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // The query's Guid becomes the project id used both to read the content and to address its
        // secrets.
        SavedProjectId collection = new(query.CollectionId);
        StoredContent stored = await _contents.ReadAsync(collection, cancellationToken).ConfigureAwait(false);

        // The first match wins, comparing ids by their Guid value.
        Domain.Requests.ApiRequest? request = stored.Content.Requests
            .FirstOrDefault(each => each.Id.Value == query.RequestId);
        if (request is null)
        {
            // A missing request gives an empty answer rather than an exception.
            return new RequestAnswer();
        }

        // The secret may be away; the rest of the request becomes up anyway.
        (bool read, string secret) = request.Auth.SecretKept
            ? await SecretAccess.ReadAsync(_secrets, collection, CollectionDetails.AuthSecretOf(request.Id), cancellationToken).ConfigureAwait(false)
            : (true, string.Empty);

        // unread takes the inverse of read, so an unread secret is flagged and not taken for an
        // empty one.
        return new RequestAnswer { Request = SavedRequestTranslation.ToContract(request, secret, unread: !read) };
    }
}
