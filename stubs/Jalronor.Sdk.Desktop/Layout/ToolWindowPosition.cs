// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Layout), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>Where a tool window docks, how large it is across that edge (in pixels) and whether it is open.</summary>
public sealed record ToolWindowPosition
{
    public ToolWindowSide Side { get; init; }

    public double Size { get; init; }

    public bool IsOpen { get; init; }
}
