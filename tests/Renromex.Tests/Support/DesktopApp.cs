using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using SylaZa.Maui;

namespace Renromex.Tests.Support;

/// <summary>The desktop app as its start composes it (<see cref="MauiProgram.CreateMauiApp"/>), on an app data
/// folder of the test's own, served on a free loopback port once its startup work has run.</summary>
internal sealed class DesktopApp : IAsyncDisposable
{
    private readonly MauiApp _app;
    private readonly AsyncServiceScope _scope;

    private DesktopApp(MauiApp app, string folder)
    {
        _app = app;
        _scope = app.Services.CreateAsyncScope();
        Folder = folder;
    }

    public string Folder { get; }

    /// <summary>One window's services, as a page of the app gets them.</summary>
    public IServiceProvider Services => _scope.ServiceProvider;

    public IDispatcher Dispatcher => Services.GetRequiredService<IDispatcher>();

    /// <summary>Where the app is served.</summary>
    public Uri Address => new(_app.Urls.First());

    /// <summary>A new, empty app data folder under the tests' temporary one.</summary>
    public static string NewFolder() => Path.Combine(TemporaryAppData.Folder, Guid.NewGuid().ToString("N"));

    public static async Task<DesktopApp> StartAsync(string? folder = null)
    {
        folder ??= NewFolder();
        MauiApp.Arguments.Value = ["--urls", "http://127.0.0.1:0", $"--{DesktopAppDataFolder.Variable}={folder}"];
        MauiApp app = MauiProgram.CreateMauiApp();
        await app.StartAsync();
        return new DesktopApp(app, folder);
    }

    public async ValueTask DisposeAsync()
    {
        await _scope.DisposeAsync();
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}
