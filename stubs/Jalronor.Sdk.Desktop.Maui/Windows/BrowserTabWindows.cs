// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Maui), not to be had: written from its callers.
// A window of the app is a tab of a browser on this machine, served by the same host.
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Windows;
using Microsoft.Extensions.Hosting;

namespace Jalronor.Sdk.Desktop.Maui.Windows;

/// <summary>The app's windows: the browser tabs showing it, each with its own scope of services.</summary>
internal sealed class BrowserTabWindows(IHostApplicationLifetime host) : IDesktopWindows, IDesktopQuitting
{
    /// <summary>The window whose tab the work under way came from.</summary>
    private static readonly AsyncLocal<BrowserTabWindow?> Current = new();

    private readonly Lock _gate = new();
    private readonly List<BrowserTabWindow> _open = [];
    private int _last;

    public event Action? Changed;

    /// <summary>Never raised: a browser tab tells the page nothing of where it stands.</summary>
    public event Action<DesktopWindowId, DesktopWindowBounds>? BoundsChanged
    {
        add { }
        remove { }
    }

    public IReadOnlyList<DesktopWindowId> Open
    {
        get
        {
            lock (_gate)
            {
                return [.. _open.Select(window => window.Id)];
            }
        }
    }

    public bool Activate(DesktopWindowId window)
    {
        BrowserTabWindow? found = Find(window);
        found?.Focus();
        return found is not null;
    }

    /// <summary>Opens a new tab on <paramref name="route"/>, from the tab the work came from, else the last tab opened.</summary>
    public Task OpenAsync(string route, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(route);
        BrowserTabWindow from = Current.Value is { Connected: true } current ? current
            : LastConnected() ?? throw new InvalidOperationException("No tab of the app is open to open another from.");
        return from.OpenTabAsync(route, cancellationToken);
    }

    /// <summary>Asks each window's close guards in turn (each shows its question in its own tab); when all allow,
    /// the host stops, which tells the app's lifetime guards. The stop is asked off the tab's own call, whose
    /// dispatcher those guards need.</summary>
    public async Task<bool> QuitAsync(CancellationToken cancellationToken)
    {
        BrowserTabWindow[] windows;
        lock (_gate)
        {
            windows = [.. _open];
        }
        foreach (var window in windows)
        {
            if (!await window.AllowsAsync(DesktopEnding.Quit, cancellationToken).ConfigureAwait(false))
            {
                return false;
            }
        }
        await Task.Run(host.StopApplication, cancellationToken).ConfigureAwait(false);
        return true;
    }

    public void SetTitle(DesktopWindowId window, string title) => Find(window)?.Retitle(title);

    /// <summary>The number the next window takes.</summary>
    internal DesktopWindowId Next() => new(Interlocked.Increment(ref _last));

    /// <summary>Marks <paramref name="window"/> as the one the work under way (and what it awaits) came from.</summary>
    internal static void WorkFrom(BrowserTabWindow window) => Current.Value = window;

    internal void Add(BrowserTabWindow window)
    {
        lock (_gate)
        {
            _open.Add(window);
        }
        Changed?.Invoke();
    }

    internal void Remove(BrowserTabWindow window)
    {
        bool removed;
        lock (_gate)
        {
            removed = _open.Remove(window);
        }
        if (removed)
        {
            Changed?.Invoke();
        }
    }

    private BrowserTabWindow? Find(DesktopWindowId id)
    {
        lock (_gate)
        {
            return _open.FirstOrDefault(window => window.Id == id);
        }
    }

    private BrowserTabWindow? LastConnected()
    {
        lock (_gate)
        {
            return _open.LastOrDefault(window => window.Connected);
        }
    }
}
