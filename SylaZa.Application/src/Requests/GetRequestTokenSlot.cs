using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.OAuth.Tokens;

namespace SylaZa.Application.Requests;

/// <summary>The OAuth token sheet of a request — its own first, the scope's when none.</summary>
/// <param name="CollectionId">The collection holding the request.</param>
public sealed record GetRequestTokenSlot(Guid CollectionId) : IQuery<OAuthTokenSlot>
{
    /// <summary>The requested request, or none for a scope's own.</summary>
    public Guid? RequestId { get; init; }

    /// <summary>The folder of a scope's own token sheet, when no request is set.</summary>
    public Guid? FolderId { get; init; }
}

internal sealed class GetRequestTokenSlotHandler : IQueryHandler<GetRequestTokenSlot, OAuthTokenSlot>
{
    private readonly RequestTokenSlots _slots;

    public GetRequestTokenSlotHandler(RequestTokenSlots slots)
    {
        ArgumentNullException.ThrowIfNull(slots);

        _slots = slots;
    }

    public Task<OAuthTokenSlot> HandleAsync(GetRequestTokenSlot query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // RequestId wins when both are set, and FolderId is then ignored. Without a request, the
        // FolderId is passed on as is, null included.
        OAuthTokenSlot slot = query.RequestId is { } requestId
            ? _slots.Of(query.CollectionId, requestId)
            : _slots.OfScope(query.CollectionId, query.FolderId);

        return Task.FromResult(slot);
    }
}
