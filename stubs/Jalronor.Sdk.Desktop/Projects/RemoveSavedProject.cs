// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.DomainEvents;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>Removes a saved project with the secrets its details name, then publishes
/// <see cref="SavedProjectRemoved"/> so what was kept for it elsewhere is forgotten too. An
/// identifier no project has removes nothing.</summary>
public sealed record RemoveSavedProject<T>(Guid Id) : ICommand
    where T : class, ISavedProjectDetails;

internal sealed class RemoveSavedProjectHandler<T>(ISavedProjectsStore<T> store, SavedProjectSecrets secrets, IDomainEventPublisher publisher)
    : ICommandHandler<RemoveSavedProject<T>>
    where T : class, ISavedProjectDetails
{
    public async Task HandleAsync(RemoveSavedProject<T> command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        SavedProject<T>? removed = null;
        await store.UpdateAsync(projects =>
        {
            removed = projects.FirstOrDefault(project => project.Id.Value == command.Id);
            return removed is null ? projects : [.. projects.Where(project => !ReferenceEquals(project, removed))];
        }, cancellationToken).ConfigureAwait(false);
        if (removed is null)
        {
            return;
        }

        await secrets.ForgetAsync(removed.Id, removed.Details.SecretNames, cancellationToken).ConfigureAwait(false);
        removed.Removed();
        try
        {
            await publisher.PublishAsync(removed, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            removed.ClearDomainEvents();
        }
    }
}
