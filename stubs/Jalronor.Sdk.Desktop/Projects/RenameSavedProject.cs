// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>Renames a saved project; refused when none has the identifier or the name is no name of a saved project.</summary>
public sealed record RenameSavedProject<T>(Guid Id, string Name) : ICommand<ProjectOrganizeAnswer>
    where T : class, ISavedProjectDetails;

internal sealed class RenameSavedProjectHandler<T>(ISavedProjectsStore<T> store)
    : ICommandHandler<RenameSavedProject<T>, ProjectOrganizeAnswer>
    where T : class, ISavedProjectDetails
{
    public async Task<ProjectOrganizeAnswer> HandleAsync(RenameSavedProject<T> command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        if (!SavedProjectName.TryParse(command.Name, out SavedProjectName? name, out var error))
        {
            return ProjectOrganizeAnswer.Refused(error);
        }
        return await SavedProjectChange.ApplyAsync(store, command.Id, project => project.With(name: name), cancellationToken).ConfigureAwait(false);
    }
}
