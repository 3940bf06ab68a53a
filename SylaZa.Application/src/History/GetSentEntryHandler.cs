using SylaZa.Application.Responses;
using SylaZa.Contracts.History;
using SylaZa.Contracts.Sending;
using SylaZa.Domain.History;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.History;

namespace SylaZa.Application.History;

/// <summary>
/// Answers a sent request with its draft intact, the attachment body loaded when the entry
/// carries one and resolved through the body disc.
/// </summary>
internal sealed class GetSentEntryHandler
    : IQueryHandler<GetSentEntry, SentEntry?>
{
    private readonly IDispatcher _dispatcher;
    private readonly ResponseBodies _bodies;

    /// <summary>Stages the dispatcher that reads the sent scope and the body disc handle.</summary>
    /// <param name="dispatcher">The dispatcher answering the sdk history reads.</param>
    /// <param name="bodies">The side-disc handle the attachment resolves through.</param>
    public GetSentEntryHandler(IDispatcher dispatcher, ResponseBodies bodies)
    {
        ArgumentNullException.ThrowIfNull(dispatcher);
        ArgumentNullException.ThrowIfNull(bodies);
        _dispatcher = dispatcher;
        _bodies = bodies;
    }

    /// <inheritdoc/>
    public async Task<SentEntry?> HandleAsync(GetSentEntry query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        // The scope is built once and reused, so the entry read and the attachment read always
        // address the same collection.
        var scope = RenromexHistory.ScopeOf(query.CollectionId);
        var entry = await _dispatcher
            .QueryAsync(new GetHistoryEntry<SentRequest>(scope, query.EntryId), cancellationToken)
            .ConfigureAwait(false);
        // A missing entry is answered as null rather than an error, so callers must handle an
        // absent result.
        if (entry is null)
        {
            return null;
        }

        // Only an entry that says it has an attachment costs a second query; otherwise the body
        // stays null and translation treats it as empty.
        var body = entry.HasAttachment
            ? await _dispatcher.QueryAsync(
                new GetHistoryAttachment("sends", scope, entry.Id), cancellationToken).ConfigureAwait(false)
            : null;
        // The body handle is passed on because a received answer may resolve its body through it
        // rather than carry it inline.
        return HistoryTranslation.EntryOf(entry, body, _bodies);
    }
}
