using SylaZa.Application.History;
using SylaZa.Contracts.Sending;
using SylaZa.Domain.Requests;
using SylaZa.Domain.History;
using SylaZa.Domain.Sending;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.History;

namespace SylaZa.Application.Responses;

/// <summary>Gets the image a response holds for its preview.</summary>
/// <param name="CollectionId">The collection the request is in.</param>
/// <param name="RequestId">The request that was sent.</param>
/// <param name="ResponseId">The response.</param>
public sealed record GetResponseImage(Guid CollectionId, Guid RequestId, Guid ResponseId) : IQuery<ResponseImage>
{
    /// <summary>The largest image that is shown, in bytes.</summary>
    public const long MostBytes = 10L * 1024 * 1024;

    /// <summary>Whether to get the image from the history, instead of from the last send.</summary>
    public bool FromHistory { get; init; }
}

/// <summary>Answers a read of the image a response holds, from the last send or from the history.</summary>
internal sealed class GetResponseImageHandler : IQueryHandler<GetResponseImage, ResponseImage>
{
    private readonly KeptResponses _responses;
    private readonly IDispatcher _dispatcher;

    /// <param name="responses">The responses kept from the last send of each request.</param>
    /// <param name="dispatcher">Dispatches a query through the pipeline, to the owning feature.</param>
    public GetResponseImageHandler(KeptResponses responses, IDispatcher dispatcher)
    {
        ArgumentNullException.ThrowIfNull(responses);
        ArgumentNullException.ThrowIfNull(dispatcher);
        _responses = responses;
        _dispatcher = dispatcher;
    }

    /// <inheritdoc />
    public async Task<ResponseImage?> HandleAsync(GetResponseImage query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        return query.FromHistory
            ? await OfTheHistoryAsync(query, cancellationToken).ConfigureAwait(false)
            : await OfTheLastAsync(query, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>The image a response holds, or none when its whole body is not an image that can be shown.</summary>
    private static ResponseImage? ImageOf(KeptResponse response, ReadOnlyMemory<byte> body)
    {
        // A body cut short, over the size limit, or whose length disagrees with the recorded size
        // is not shown, so a partial image is never decoded.
        if (response.Truncated || response.Size > GetResponseImage.MostBytes || body.Length != response.Size)
        {
            return null;
        }
        // The content type is taken from the sniffed view of the bytes, not only the header, and
        // the pattern also requires an image type to be known.
        if (BodyView.Of(response.ContentType, body.Span) is not { Kind: BodyKind.Image, ImageType: { } contentType })
        {
            return null;
        }
        // Width and height stay null when the size cannot be read from the bytes; the image is
        // still returned.
        var size = ImageSize.Of(contentType, body.Span);
        return new()
        {
            Bytes = body,
            ContentType = contentType,
            Width = size?.Width,
            Height = size?.Height,
        };
    }

    /// <summary>Gets the image of the last send.</summary>
    private async Task<ResponseImage?> OfTheLastAsync(GetResponseImage query, CancellationToken cancellationToken)
    {
        var response = await _responses.ReadAsync(new(query.CollectionId), new(query.RequestId), cancellationToken).ConfigureAwait(false);
        // The kept response is only the last send, so an older response id gets nothing rather
        // than a newer image.
        return response is null || response.Id != query.ResponseId ? null : ImageOf(response, response.Body);
    }

    /// <summary>Gets the image of the response a request answered, at that time.</summary>
    private async Task<ResponseImage?> OfTheHistoryAsync(GetResponseImage query, CancellationToken cancellationToken)
    {
        var scope = RenromexHistory.ScopeOf(query.CollectionId);
        var entry = await _dispatcher.QueryAsync(new GetHistoryEntry<SentRequest>(scope, query.ResponseId), cancellationToken).ConfigureAwait(false);
        // An entry with no response or no attachment has no body to show.
        if (entry?.Item?.Response is not { } response || !entry.HasAttachment)
        {
            return null;
        }
        // The body of a past send is its attachment, stored under the "sends" name in the same
        // scope as the entry.
        var body = await _dispatcher.QueryAsync(new GetHistoryAttachment("sends", scope, entry.Id), cancellationToken).ConfigureAwait(false);
        return body is null ? null : ImageOf(response, body);
    }
}
