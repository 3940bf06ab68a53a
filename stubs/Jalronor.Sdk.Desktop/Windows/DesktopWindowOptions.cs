// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Windows), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Windows;

/// <summary>How the app's windows show.</summary>
public sealed class DesktopWindowOptions
{
    /// <summary>The title a window starts with, read from the app's services when the window opens.</summary>
    public Func<IServiceProvider, string>? Title { get; init; }

    /// <summary>Where a window opening should stand; null leaves it where the machine puts it.</summary>
    public Func<DesktopWindowId, DesktopWindowBounds?>? RememberBounds { get; init; }

    /// <summary>The app's logo, as a path of its static web assets.</summary>
    public string? Logo { get; init; }
}
