// Stand-in for the MAUI host (Microsoft.Maui.Hosting), which needs the MAUI workload and a Mac: only the members
// MauiProgram calls, over ASP.NET Core's web application, with the running that Program and AppDelegate do.
using Jalronor.Sdk.Desktop.Lifetime;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Maui.Hosting;

/// <summary>The built app: its services, and the web application its windows are served from.</summary>
public sealed class MauiApp : IAsyncDisposable
{
    private readonly WebApplication _web;
    private readonly SemaphoreSlim _starting = new(1, 1);
    private bool _started;

    internal MauiApp(WebApplication web) => _web = web;

    /// <summary>The command line the next <see cref="CreateBuilder"/> reads (for example <c>--urls</c>),
    /// set by <c>Program.Main</c>, or by a test for the app it starts.</summary>
    internal static AsyncLocal<string[]?> Arguments { get; } = new();

    public IServiceProvider Services => _web.Services;

    /// <summary>The addresses the app is served at, once started.</summary>
    internal ICollection<string> Urls => _web.Urls;

    public static MauiAppBuilder CreateBuilder() =>
        new(WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = Arguments.Value ?? [],
            // The host's name, not the process's (a test runner's), names the static web assets' manifests.
            ApplicationName = typeof(MauiApp).Assembly.GetName().Name,
        }));

    /// <summary>Runs the startup work, then serves the app until it is stopped.</summary>
    internal async Task RunAsync(CancellationToken cancellationToken = default)
    {
        await StartAsync(cancellationToken).ConfigureAwait(false);
        await _web.WaitForShutdownAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Runs the startup work (<see cref="IDesktopStartupWork"/>), then starts serving; a second call does nothing.</summary>
    internal async Task StartAsync(CancellationToken cancellationToken = default)
    {
        await _starting.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (_started)
            {
                return;
            }
            foreach (IDesktopStartupWork work in _web.Services.GetServices<IDesktopStartupWork>())
            {
                await work.RunAsync(cancellationToken).ConfigureAwait(false);
            }
            await _web.StartAsync(cancellationToken).ConfigureAwait(false);
            _started = true;
        }
        finally
        {
            _starting.Release();
        }
    }

    internal Task StopAsync(CancellationToken cancellationToken = default) => _web.StopAsync(cancellationToken);

    public ValueTask DisposeAsync() => _web.DisposeAsync();
}
