// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Windows), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Windows;

/// <summary>The windows of the app.</summary>
public interface IDesktopWindows
{
    /// <summary>Raised when a window opens or closes.</summary>
    event Action? Changed;

    /// <summary>Raised when a window moves or is resized.</summary>
    event Action<DesktopWindowId, DesktopWindowBounds>? BoundsChanged;

    /// <summary>The windows open now, in the order they opened.</summary>
    IReadOnlyList<DesktopWindowId> Open { get; }

    /// <summary>Brings the window forward; false when it is not open.</summary>
    bool Activate(DesktopWindowId window);

    /// <summary>Opens a new window on <paramref name="route"/>.</summary>
    Task OpenAsync(string route, CancellationToken cancellationToken);

    /// <summary>Sets the title the window shows.</summary>
    void SetTitle(DesktopWindowId window, string title);
}
