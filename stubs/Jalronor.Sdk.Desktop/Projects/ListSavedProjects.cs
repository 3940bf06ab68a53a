// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>Lists the saved projects of one kind, in the order they were added.</summary>
public sealed record ListSavedProjects<T> : IQuery<SavedProjectsReading<T>>
    where T : class, ISavedProjectDetails;

internal sealed class ListSavedProjectsHandler<T>(ISavedProjectsStore<T> store)
    : IQueryHandler<ListSavedProjects<T>, SavedProjectsReading<T>>
    where T : class, ISavedProjectDetails
{
    public async Task<SavedProjectsReading<T>> HandleAsync(ListSavedProjects<T> query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        return await store.ReadAsync(cancellationToken).ConfigureAwait(false);
    }
}
