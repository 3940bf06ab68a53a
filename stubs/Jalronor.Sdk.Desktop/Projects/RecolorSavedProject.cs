// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>Sets the colour of a saved project, or mutes it back to the default with null.</summary>
public sealed record RecolorSavedProject<T>(Guid Id, IdentityColor? Color) : ICommand<ProjectOrganizeAnswer>
    where T : class, ISavedProjectDetails;

internal sealed class RecolorSavedProjectHandler<T>(ISavedProjectsStore<T> store)
    : ICommandHandler<RecolorSavedProject<T>, ProjectOrganizeAnswer>
    where T : class, ISavedProjectDetails
{
    public Task<ProjectOrganizeAnswer> HandleAsync(RecolorSavedProject<T> command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        return SavedProjectChange.ApplyAsync(store, command.Id, project => project.Recolored(command.Color), cancellationToken);
    }
}

/// <summary>A change to one saved project, kept in its store.</summary>
internal static class SavedProjectChange
{
    public static async Task<ProjectOrganizeAnswer> ApplyAsync<T>(
        ISavedProjectsStore<T> store, Guid id, Func<SavedProject<T>, SavedProject<T>> change, CancellationToken cancellationToken)
        where T : class, ISavedProjectDetails
    {
        bool found = false;
        await store.UpdateAsync(projects =>
        {
            found = projects.Any(project => project.Id.Value == id);
            return found ? [.. projects.Select(project => project.Id.Value == id ? change(project) : project)] : projects;
        }, cancellationToken).ConfigureAwait(false);
        return found ? ProjectOrganizeAnswer.Done() : ProjectOrganizeAnswer.NotFound();
    }
}
