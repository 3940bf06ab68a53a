// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Layout), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>The arrangement a window starts with, as the app declares it.</summary>
public sealed class WindowLayoutDefaults
{
    /// <summary>The declared arrangement.</summary>
    public WindowArrangement Arrangement { get; private set; } = new();

    public WindowLayoutDefaults ToolWindow(string toolWindow, ToolWindowPosition position)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(toolWindow);
        ArgumentNullException.ThrowIfNull(position);
        Arrangement = Arrangement.WithPosition(toolWindow, position);
        return this;
    }

    public WindowLayoutDefaults Split(string split, double share)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(split);
        Arrangement = Arrangement.WithSplit(split, share);
        return this;
    }
}
