// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Lifetime), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>What a close guard is asked about: why the app or a window is ending.</summary>
public enum DesktopEnding
{
    /// <summary>The whole app quits (on a console: Ctrl+C).</summary>
    Quit,

    /// <summary>One window closes while the app goes on.</summary>
    WindowClosing,

    /// <summary>The person signs out, which closes the app's windows.</summary>
    SignOut,
}
