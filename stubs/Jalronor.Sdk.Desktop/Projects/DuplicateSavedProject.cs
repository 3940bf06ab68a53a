// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Domain.Identifiers;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>Saves a copy of a saved project, its secrets with it, under a fresh identifier and a copy's
/// name; null when no project has the identifier.</summary>
public sealed record DuplicateSavedProject<T>(Guid Id) : ICommand<SavedProject<T>?>
    where T : class, ISavedProjectDetails;

internal sealed class DuplicateSavedProjectHandler<T>(ISavedProjectsStore<T> store, SavedProjectSecrets secrets, TimeProvider clock)
    : ICommandHandler<DuplicateSavedProject<T>, SavedProject<T>?>
    where T : class, ISavedProjectDetails
{
    public async Task<SavedProject<T>?> HandleAsync(DuplicateSavedProject<T> command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        SavedProject<T>? original = null, copy = null;
        await store.UpdateAsync(projects =>
        {
            original = projects.FirstOrDefault(project => project.Id.Value == command.Id);
            if (original is null)
            {
                return projects;
            }
            SavedProjectName.TryParse(SavedProjectCopyName.Of(original.Name.Value, projects.Select(project => project.Name.Value)), out SavedProjectName? name, out _);
            copy = original.With(id: Identifier.New<SavedProjectId>(), name: name, createdAt: clock.GetUtcNow());
            return [.. projects, copy];
        }, cancellationToken).ConfigureAwait(false);
        if (original is null || copy is null)
        {
            return null;
        }

        try
        {
            await secrets.CopyAsync(original.Id, copy.Id, original.Details.SecretNames, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // A copy without its secrets is not left behind.
            SavedProject<T> made = copy;
            await secrets.ForgetAsync(made.Id, made.Details.SecretNames, CancellationToken.None).ConfigureAwait(false);
            await store.UpdateAsync(projects => [.. projects.Where(project => project.Id != made.Id)], CancellationToken.None).ConfigureAwait(false);
            throw;
        }
        return copy;
    }
}
