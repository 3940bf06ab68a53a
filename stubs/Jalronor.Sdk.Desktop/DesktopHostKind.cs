// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop;

/// <summary>Which host the app runs in; screens leave out what their host cannot do.</summary>
public enum DesktopHostKind
{
    /// <summary>The desktop app on a machine of its own, with every part of it available
    /// (the default, so a screen no host kind reaches treats itself as on the desktop).</summary>
    Desktop,

    /// <summary>A demo: nothing is read from the machine's files, certificates are not kept, nothing is updated
    /// and the account can be neither managed nor left.</summary>
    Demo,

    /// <summary>A cross-platform app that shows one window and opens no others.</summary>
    CrossPlatformApp,
}
