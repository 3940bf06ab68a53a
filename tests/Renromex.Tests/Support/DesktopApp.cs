using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Localization.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SylaZa.Application.DependencyInjection;
using SylaZa.Application.Layout;
using SylaZa.Application.Runs;
using SylaZa.Application.Sessions;
using SylaZa.Infrastructure.DependencyInjection;

namespace Renromex.Tests.Support;

/// <summary>The desktop app's services composed as MauiProgram composes those that build here, on an
/// app data folder of the test's own, started as the host starts them.</summary>
internal sealed class DesktopApp : IAsyncDisposable
{
    private readonly ServiceProvider _services;
    private readonly AsyncServiceScope _scope;

    private DesktopApp(ServiceProvider services, string folder)
    {
        _services = services;
        _scope = services.CreateAsyncScope();
        Folder = folder;
    }

    public string Folder { get; }

    public IDispatcher Dispatcher => _scope.ServiceProvider.GetRequiredService<IDispatcher>();

    /// <summary>A new, empty app data folder under the tests' temporary one.</summary>
    public static string NewFolder() => Path.Combine(TemporaryAppData.Folder, Guid.NewGuid().ToString("N"));

    public static async Task<DesktopApp> StartAsync(string? folder = null)
    {
        folder ??= NewFolder();
        var services = new ServiceCollection()
            .AddSingleton<IAppDataFolder>(new DesktopAppDataFolder(folder))
            .AddDesktopConsoleMachine("renromex")
            .AddJalronorLocalization(new ConfigurationBuilder().Build())
            .AddDesktopSettings()
            .AddDesktopReopening()
            .AddRenromexApplication()
            .AddRenromexInfrastructure()
            .AddDesktopWindowLayout(RenromexWindowLayout.Declare)
            // AddRenromexUi (007, not built here) ends with this; OpenCollections' startup work reads its general section.
            .AddRenromexSettingsSections()
            .BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true, ValidateOnBuild = true });
        services.GetRequiredService<OpenCollections>();
        services.GetRequiredService<RunScheduler>().Start();
        // The host runs the startup work before the first window shows.
        foreach (var work in services.GetServices<IDesktopStartupWork>())
        {
            await work.RunAsync(CancellationToken.None);
        }

        return new DesktopApp(services, folder);
    }

    public async ValueTask DisposeAsync()
    {
        await _scope.DisposeAsync();
        await _services.DisposeAsync();
    }
}
