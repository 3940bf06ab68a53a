// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Maui), not to be had: written from its callers.
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Maui.Hosting;
using Jalronor.Sdk.Desktop.Network;
using Jalronor.Sdk.Desktop.Windows;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Desktop.Maui.Windows;

/// <summary>One window of the app: a browser tab, for as long as its scope of services lives
/// (a page being rendered, or the tab's connection). As the external browser it shows each address in a new tab.</summary>
internal sealed class BrowserTabWindow : IDesktopWindow, IExternalBrowser, IDisposable
{
    private readonly BrowserTabWindows _windows;
    private readonly IJSRuntime _js;
    private readonly Lock _gate = new();
    private readonly List<Func<DesktopEnding, CancellationToken, Task<bool>>> _guards = [];

    public BrowserTabWindow(BrowserTabWindows windows, IJSRuntime js, DesktopAppRoot root, IServiceProvider services)
    {
        _windows = windows;
        _js = js;
        Id = windows.Next();
        Title = root.Window.Title?.Invoke(services) ?? string.Empty;
        windows.Add(this);
        // A tab stands where the browser puts it, so the place remembered for it is asked for and left unused.
        _ = root.Window.RememberBounds?.Invoke(Id);
    }

    public DesktopWindowId Id { get; }

    /// <summary>The title the tab shows.</summary>
    public string Title { get; private set; }

    /// <summary>Whether the tab is connected, so that the page can be reached from here.</summary>
    public bool Connected { get; set; }

    /// <summary>Raised when <see cref="Title"/> changes.</summary>
    public event Action? TitleChanged;

    public IDisposable AddCloseGuard(Func<DesktopEnding, CancellationToken, Task<bool>> guard)
    {
        ArgumentNullException.ThrowIfNull(guard);
        lock (_gate)
        {
            _guards.Add(guard);
        }
        return new Removal(this, guard);
    }

    /// <summary>Asks the close guards in the order they were added; when all agree the tab is closed
    /// (the browser closes only tabs the app opened; any other is left showing, though the window is closed).</summary>
    public async Task<bool> RequestCloseAsync(CancellationToken cancellationToken)
    {
        if (!await AllowsAsync(DesktopEnding.WindowClosing, cancellationToken).ConfigureAwait(false))
        {
            return false;
        }

        _windows.Remove(this);
        if (Connected)
        {
            try
            {
                await _js.InvokeVoidAsync("close", cancellationToken).ConfigureAwait(false);
            }
            catch (JSDisconnectedException)
            {
                // The tab went first.
            }
        }
        return true;
    }

    public Task OpenAsync(Uri address, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(address);
        return OpenTabAsync(address.AbsoluteUri, cancellationToken);
    }

    public void Dispose() => _windows.Remove(this);

    /// <summary>Asks the close guards, in the order they were added, whether the window may end for <paramref name="ending"/>.</summary>
    internal async Task<bool> AllowsAsync(DesktopEnding ending, CancellationToken cancellationToken)
    {
        Func<DesktopEnding, CancellationToken, Task<bool>>[] guards;
        lock (_gate)
        {
            guards = [.. _guards];
        }
        foreach (var guard in guards)
        {
            if (!await guard(ending, cancellationToken).ConfigureAwait(false))
            {
                return false;
            }
        }
        return true;
    }

    internal Task OpenTabAsync(string route, CancellationToken cancellationToken) =>
        _js.InvokeVoidAsync("open", route, "_blank").AsTask().WaitAsync(cancellationToken);

    internal void Focus()
    {
        if (Connected)
        {
            _ = _js.InvokeVoidAsync("focus").AsTask().ContinueWith(_ => { }, TaskScheduler.Default);
        }
    }

    internal void Retitle(string title)
    {
        Title = title ?? string.Empty;
        TitleChanged?.Invoke();
    }

    private sealed class Removal(BrowserTabWindow window, Func<DesktopEnding, CancellationToken, Task<bool>> guard) : IDisposable
    {
        private int _done;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _done, 1) == 0)
            {
                lock (window._gate)
                {
                    window._guards.Remove(guard);
                }
            }
        }
    }
}
