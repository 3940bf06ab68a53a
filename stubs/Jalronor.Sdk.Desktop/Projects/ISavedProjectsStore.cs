// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>Where the saved projects of one kind are kept.</summary>
public interface ISavedProjectsStore<T>
    where T : class, ISavedProjectDetails
{
    ValueTask<SavedProjectsReading<T>> ReadAsync(CancellationToken cancellationToken);

    /// <summary>Replaces the projects with what <paramref name="change"/> makes of them, one change at a
    /// time, and completes once that is kept; a change answering null or the same list keeps nothing.</summary>
    ValueTask UpdateAsync(
        Func<IReadOnlyList<SavedProject<T>>, IReadOnlyList<SavedProject<T>>> change,
        CancellationToken cancellationToken);

    /// <summary>As <see cref="UpdateAsync"/>, but a store may keep the change after completing; by default it does not.</summary>
    ValueTask UpdateSoonAsync(
        Func<IReadOnlyList<SavedProject<T>>, IReadOnlyList<SavedProject<T>>> change,
        CancellationToken cancellationToken) => UpdateAsync(change, cancellationToken);
}
