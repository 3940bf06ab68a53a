// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Updates), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>How a newer version is taken.</summary>
public enum DesktopUpdateMode
{
    /// <summary>Downloaded in the background, then applied by restarting the app.</summary>
    Restart,

    /// <summary>Downloaded by the person, from a link, to install by hand.</summary>
    Download,
}
