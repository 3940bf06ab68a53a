// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Lifetime), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>The app's lifetime, which close guards are asked before it ends.</summary>
public interface IDesktopLifetime
{
    /// <summary>Adds a guard asked, with why, before the app ends; false keeps it running.
    /// Disposing the result removes the guard.</summary>
    IDisposable AddCloseGuard(Func<DesktopEnding, Task<bool>> guard);
}
