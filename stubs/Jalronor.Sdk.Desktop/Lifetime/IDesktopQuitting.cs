// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Lifetime), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>The app's Quit, as the shell does it: each window's close guards are asked, with
/// <see cref="DesktopEnding.Quit"/>, and the app ends only when all allow.</summary>
public interface IDesktopQuitting
{
    /// <summary>True when every window allowed it and the app is ending; false when one kept it running.</summary>
    Task<bool> QuitAsync(CancellationToken cancellationToken);
}
