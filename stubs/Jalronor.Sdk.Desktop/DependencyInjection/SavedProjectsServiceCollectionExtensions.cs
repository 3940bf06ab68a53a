// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.DependencyInjection), not to be had: written from its callers.
using System.Text.Json.Serialization.Metadata;
using Jalronor.Sdk.Application.DomainEvents;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

public static class SavedProjectsServiceCollectionExtensions
{
    /// <summary>
    /// The saved projects of kind <paramref name="kind"/>, kept in <paramref name="fileName"/> under the app
    /// data folder, with their details written as <paramref name="details"/> reads them: the store (a
    /// singleton made by a factory), their secrets (keyed under <paramref name="kind"/>), the handlers of the
    /// list, get, add, rename, recolour, remove and duplicate requests, and the domain event publisher the
    /// removal tells <see cref="SavedProjectRemoved"/> through. A file an earlier build wrote in its own
    /// layout is read by <paramref name="legacyReader"/>, which is handed the app data folder first.
    /// </summary>
    public static IServiceCollection AddDesktopSavedProjects<T>(
        this IServiceCollection services,
        string fileName,
        string kind,
        JsonTypeInfo<T> details,
        ISavedProjectsLegacyReader<T>? legacyReader = null)
        where T : class, ISavedProjectDetails
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentException.ThrowIfNullOrWhiteSpace(fileName);
        ArgumentException.ThrowIfNullOrWhiteSpace(kind);
        ArgumentNullException.ThrowIfNull(details);

        services.AddDesktopPendingWrites();
        services.AddSingleton<ISavedProjectsStore<T>>(provider =>
        {
            IAppDataFolder folder = provider.GetRequiredService<IAppDataFolder>();
            legacyReader?.ReadTheContentsIn(folder);
            return new DesktopSavedProjectsStore<T>(
                folder, fileName, kind, details, legacyReader,
                provider.GetService<TimeProvider>() ?? TimeProvider.System,
                provider.GetService<ILoggerFactory>()?.CreateLogger<DesktopSavedProjectsStore<T>>() ?? (ILogger)NullLogger.Instance,
                provider.GetService<IDesktopPendingWriters>());
        });
        services.TryAddSingleton(provider => new SavedProjectSecrets(provider.GetRequiredService<ISecretStore>(), kind));
        services.TryAddTransient<IDomainEventPublisher, DomainEventPublisher>();

        services.TryAddTransient<IQueryHandler<ListSavedProjects<T>, SavedProjectsReading<T>>, ListSavedProjectsHandler<T>>();
        services.TryAddTransient<IQueryHandler<GetSavedProject<T>, SavedProject<T>?>, GetSavedProjectHandler<T>>();
        services.TryAddTransient<ICommandHandler<AddSavedProject<T>>, AddSavedProjectHandler<T>>();
        services.TryAddTransient<ICommandHandler<RenameSavedProject<T>, ProjectOrganizeAnswer>, RenameSavedProjectHandler<T>>();
        services.TryAddTransient<ICommandHandler<RecolorSavedProject<T>, ProjectOrganizeAnswer>, RecolorSavedProjectHandler<T>>();
        services.TryAddTransient<ICommandHandler<RemoveSavedProject<T>>, RemoveSavedProjectHandler<T>>();
        services.TryAddTransient<ICommandHandler<DuplicateSavedProject<T>, SavedProject<T>?>, DuplicateSavedProjectHandler<T>>();
        return services;
    }
}
