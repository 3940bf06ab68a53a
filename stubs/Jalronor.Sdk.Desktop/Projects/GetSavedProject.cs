// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>One saved project; null when none has the identifier.</summary>
public sealed record GetSavedProject<T>(Guid Id) : IQuery<SavedProject<T>?>
    where T : class, ISavedProjectDetails;

internal sealed class GetSavedProjectHandler<T>(ISavedProjectsStore<T> store)
    : IQueryHandler<GetSavedProject<T>, SavedProject<T>?>
    where T : class, ISavedProjectDetails
{
    public async Task<SavedProject<T>?> HandleAsync(GetSavedProject<T> query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        SavedProjectsReading<T> reading = await store.ReadAsync(cancellationToken).ConfigureAwait(false);
        return reading.Projects.FirstOrDefault(project => project.Id.Value == query.Id);
    }
}
