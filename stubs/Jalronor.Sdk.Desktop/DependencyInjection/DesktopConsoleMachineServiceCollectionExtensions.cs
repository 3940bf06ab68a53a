// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.DependencyInjection), not to be had: written from its callers.
using Jalronor.Sdk.Desktop.Console;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

public static class DesktopConsoleMachineServiceCollectionExtensions
{
    /// <summary>What a console machine gives the app named <paramref name="name"/>: its lifetime,
    /// which Ctrl+C goes through.</summary>
    public static IServiceCollection AddDesktopConsoleMachine(this IServiceCollection services, string name)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentException.ThrowIfNullOrWhiteSpace(name);

        services.TryAddSingleton<ConsoleDesktopLifetime>();
        return services;
    }
}
