// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.History), not to be had: written from its callers.
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>One entry of the scope's history; null when the scope keeps none by that id.</summary>
public sealed record GetHistoryEntry<T>(string Scope, Guid Id) : IQuery<HistoryEntry<T>?>;

internal sealed class GetHistoryEntryHandler<T>(ExecutionHistory<T> history) : IQueryHandler<GetHistoryEntry<T>, HistoryEntry<T>?>
{
    public Task<HistoryEntry<T>?> HandleAsync(GetHistoryEntry<T> query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        return history.EntryAsync(query.Scope, query.Id, cancellationToken);
    }
}
