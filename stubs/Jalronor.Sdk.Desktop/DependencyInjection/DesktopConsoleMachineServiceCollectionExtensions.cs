// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.DependencyInjection), not to be had: written from its callers.
using Jalronor.Sdk.Desktop.Console;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

public static class DesktopConsoleMachineServiceCollectionExtensions
{
    /// <summary>What a console machine gives the app named <paramref name="name"/>: its lifetime,
    /// which Ctrl+C goes through; its app data folder (see <see cref="DesktopAppDataFolder"/> for where);
    /// a secret store kept in memory for the run; and the machine's files, read straight from disk.
    /// Registrations made before are kept.</summary>
    public static IServiceCollection AddDesktopConsoleMachine(this IServiceCollection services, string name)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentException.ThrowIfNullOrWhiteSpace(name);

        services.TryAddSingleton<ConsoleDesktopLifetime>();
        services.TryAddSingleton<IDesktopLifetime>(provider => provider.GetRequiredService<ConsoleDesktopLifetime>());
        services.TryAddSingleton<IAppDataFolder>(_ => DesktopAppDataFolder.Of(name));
        services.TryAddSingleton<ISecretStore, InMemorySecretStore>();
        services.TryAddSingleton<IMachineFiles, PlainMachineFiles>();
        return services;
    }
}
