// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Layout), not to be had: written from its callers.
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Jalronor.Sdk.Desktop.Layout;

public static class WindowLayoutServiceCollectionExtensions
{
    /// <summary>The window layout the app declares through <paramref name="declare"/>, with the
    /// arrangements windows are left in kept under the app data folder.</summary>
    public static IServiceCollection AddDesktopWindowLayout(this IServiceCollection services, Action<WindowLayoutDefaults> declare)
    {
        AddDefaults(services, declare);
        services.AddDesktopPendingWrites();
        services.TryAddSingleton<IWindowArrangements>(provider => new WindowArrangements(
            provider.GetRequiredService<WindowLayoutDefaults>(),
            provider.GetRequiredService<IAppDataFolder>(),
            provider.GetService<TimeProvider>() ?? TimeProvider.System,
            provider.GetService<ILoggerFactory>()?.CreateLogger<WindowArrangements>() ?? (ILogger)NullLogger.Instance,
            provider.GetService<IDesktopPendingWriters>()));
        return services;
    }

    /// <summary>As <see cref="AddDesktopWindowLayout"/>, the arrangements kept in memory only.</summary>
    public static IServiceCollection AddInMemoryDesktopWindowLayout(this IServiceCollection services, Action<WindowLayoutDefaults> declare)
    {
        AddDefaults(services, declare);
        services.TryAddSingleton<IWindowArrangements>(provider => new WindowArrangements(provider.GetRequiredService<WindowLayoutDefaults>()));
        return services;
    }

    private static void AddDefaults(IServiceCollection services, Action<WindowLayoutDefaults> declare)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(declare);
        var defaults = new WindowLayoutDefaults();
        declare(defaults);
        services.TryAddSingleton(defaults);
        services.TryAddTransient<ICommandHandler<ForgetWindowArrangement>, ForgetWindowArrangementHandler>();
    }
}
