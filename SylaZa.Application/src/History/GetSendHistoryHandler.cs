using SylaZa.Contracts.History;
using SylaZa.Domain.History;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.History;

namespace SylaZa.Application.History;

/// <summary>
/// Answers the sent listing in the contract's own shape, translating the domain's
/// <see cref="SentRequest"/> summaries at this seam. The set-aside section carries over.
/// </summary>
internal sealed class GetSendHistoryHandler
    : IQueryHandler<GetSendHistory, SendHistory>
{
    private readonly IDispatcher _dispatcher;

    /// <summary>Stages the dispatcher that answers the collection's sent scope.</summary>
    /// <param name="dispatcher">The dispatcher for the inner sdk listing.</param>
    public GetSendHistoryHandler(IDispatcher dispatcher)
    {
        // Rejecting null here keeps every later query from failing deep inside the dispatch call.
        ArgumentNullException.ThrowIfNull(dispatcher);
        _dispatcher = dispatcher;
    }

    /// <inheritdoc/>
    public async Task<SendHistory> HandleAsync(GetSendHistory query, CancellationToken cancellationToken)
    {
        // The scope comes from the collection id alone, so the search text only narrows entries
        // within that collection.
        ArgumentNullException.ThrowIfNull(query);
        var listing = await _dispatcher
            .QueryAsync(new GetHistory<SentRequest>(RenromexHistory.ScopeOf(query.CollectionId), query.Search), cancellationToken)
            .ConfigureAwait(false);
        // Both the flat entries and each day's entries go through the same translation, so a row
        // reads the same in either view.
        return new SendHistory
        {
            Entries = [.. listing.Entries.Select(HistoryTranslation.ToContract)],
            Days =
            [
                .. listing.Days
                    .Select(day => new HistoryListingDay<SentSummary>
                    {
                        Day = day.Day,
                        Kind = day.Kind,
                        Entries = [.. day.Entries.Select(HistoryTranslation.ToContract)],
                    }),
            ],
            SetAside = listing.SetAside,
        };
    }
}
