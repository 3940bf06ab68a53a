// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Maui.DependencyInjection), not to be had: written from its callers.
// The machine here is this one, through a browser: windows are its tabs, file picks a dialog in the
// page, and secrets a plain file under the app data folder.
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Maui.Files;
using Jalronor.Sdk.Desktop.Maui.Windows;
using Jalronor.Sdk.Desktop.Network;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Desktop.Windows;
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.Maui.DependencyInjection;

public static class DesktopMauiMachineServiceCollectionExtensions
{
    /// <summary>The folder the app data folder is under on the user's local application data, when
    /// neither the setting nor the environment variable <see cref="DesktopAppDataFolder.Variable"/> names one.</summary>
    private const string AppName = "renromex";

    /// <summary>What the machine gives the app: its app data folder (the setting or environment variable
    /// <see cref="DesktopAppDataFolder.Variable"/>, else under the user's local application data), a secret
    /// store on a file under it, the machine's files and a picker for them, and the windows, each a
    /// browser tab. Registrations made before are kept.</summary>
    public static IServiceCollection AddDesktopMauiMachine(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.TryAdd(ServiceDescriptor.Singleton(typeof(DesktopHostKind), DesktopHostKind.Desktop));
        services.TryAddSingleton<IAppDataFolder>(provider =>
            provider.GetService<IConfiguration>()?[DesktopAppDataFolder.Variable] is { Length: > 0 } chosen
                ? new DesktopAppDataFolder(chosen)
                : DesktopAppDataFolder.Of(AppName));
        services.TryAddSingleton<ISecretStore, DesktopFileSecretStore>();
        services.TryAddSingleton<IMachineFiles, PlainMachineFiles>();
        services.TryAddTransient<IQueryHandler<GetMachineFileInfo, MachineFileReading<MachineFileInfo>>, GetMachineFileInfoHandler>();

        services.TryAddScoped<MachineFilePicking>();
        services.TryAddTransient<IQueryHandler<PickFileToOpen, string?>, PickFileToOpenHandler>();

        services.TryAddSingleton<BrowserTabWindows>();
        services.TryAddSingleton<IDesktopWindows>(provider => provider.GetRequiredService<BrowserTabWindows>());
        services.TryAddSingleton<IDesktopQuitting>(provider => provider.GetRequiredService<BrowserTabWindows>());
        services.TryAddScoped<BrowserTabWindow>();
        services.TryAddScoped<IDesktopWindow>(provider => provider.GetRequiredService<BrowserTabWindow>());
        services.TryAddScoped<IExternalBrowser>(provider => provider.GetRequiredService<BrowserTabWindow>());
        services.TryAddEnumerable(ServiceDescriptor.Scoped<CircuitHandler, WindowCircuitHandler>());
        return services;
    }
}
