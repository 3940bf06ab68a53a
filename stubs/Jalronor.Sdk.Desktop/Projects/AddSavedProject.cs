// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>Saves a new project after the others; one made without a creation time is given the time it is added.</summary>
public sealed record AddSavedProject<T>(SavedProject<T> Project) : ICommand
    where T : class, ISavedProjectDetails;

internal sealed class AddSavedProjectHandler<T>(ISavedProjectsStore<T> store, TimeProvider clock)
    : ICommandHandler<AddSavedProject<T>>
    where T : class, ISavedProjectDetails
{
    public async Task HandleAsync(AddSavedProject<T> command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        ArgumentNullException.ThrowIfNull(command.Project);
        SavedProject<T> project = command.Project.CreatedAt == default
            ? command.Project.With(createdAt: clock.GetUtcNow())
            : command.Project;
        await store.UpdateAsync(projects => projects.Any(saved => saved.Id == project.Id)
            ? throw new InvalidOperationException($"A saved project with the identifier {project.Id} exists already.")
            : [.. projects, project], cancellationToken).ConfigureAwait(false);
    }
}
