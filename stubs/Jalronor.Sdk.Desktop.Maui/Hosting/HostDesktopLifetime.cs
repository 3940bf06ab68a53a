// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Maui.Hosting), not to be had: written from its callers.
using Jalronor.Sdk.Desktop.Lifetime;
using Microsoft.Extensions.Hosting;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

/// <summary>The app's lifetime on the web host: when the host stops (Ctrl+C where it runs), each close
/// guard is told the app quits. A served app cannot be kept running, so the guards' answers only
/// inform; they are given a few seconds in all.</summary>
internal sealed class HostDesktopLifetime : IDesktopLifetime, IDisposable
{
    private static readonly TimeSpan Told = TimeSpan.FromSeconds(5);

    private readonly Lock _gate = new();
    private readonly List<Func<DesktopEnding, Task<bool>>> _guards = [];
    private readonly CancellationTokenRegistration _stopping;

    public HostDesktopLifetime(IHostApplicationLifetime host) =>
        _stopping = host.ApplicationStopping.Register(TellTheGuards);

    public IDisposable AddCloseGuard(Func<DesktopEnding, Task<bool>> guard)
    {
        ArgumentNullException.ThrowIfNull(guard);
        lock (_gate)
        {
            _guards.Add(guard);
        }
        return new Removal(() =>
        {
            lock (_gate)
            {
                _guards.Remove(guard);
            }
        });
    }

    public void Dispose() => _stopping.Dispose();

    private void TellTheGuards()
    {
        Func<DesktopEnding, Task<bool>>[] guards;
        lock (_gate)
        {
            guards = [.. _guards];
        }
        try
        {
            Task.WhenAll(guards.Select(guard => guard(DesktopEnding.Quit))).Wait(Told);
        }
        catch (AggregateException)
        {
            // A guard that fails keeps nothing from ending.
        }
    }

    private sealed class Removal(Action remove) : IDisposable
    {
        private int _done;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _done, 1) == 0)
            {
                remove();
            }
        }
    }
}
