// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Windows), not to be had: written from its callers.
using Jalronor.Sdk.Desktop.Lifetime;

namespace Jalronor.Sdk.Desktop.Windows;

/// <summary>One window of the app.</summary>
public interface IDesktopWindow
{
    DesktopWindowId Id { get; }

    /// <summary>Asks the window to close, its close guards first; true when it closed.</summary>
    Task<bool> RequestCloseAsync(CancellationToken cancellationToken);

    /// <summary>Adds a guard asked before this window closes; disposing the result removes it.</summary>
    IDisposable AddCloseGuard(Func<DesktopEnding, CancellationToken, Task<bool>> guard);
}
