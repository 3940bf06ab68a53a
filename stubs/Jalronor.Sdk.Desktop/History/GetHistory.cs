// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.History), not to be had: written from its callers.
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>The scope's entries whose search text holds <paramref name="Search"/>, newest first; all of them when it is blank.</summary>
public sealed record GetHistory<T>(string Scope, string? Search = null) : IQuery<HistoryListing<T>>;

internal sealed class GetHistoryHandler<T>(ExecutionHistory<T> history) : IQueryHandler<GetHistory<T>, HistoryListing<T>>
{
    public Task<HistoryListing<T>> HandleAsync(GetHistory<T> query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        return history.ListAsync(query.Scope, query.Search, cancellationToken);
    }
}
