// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Layout), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>How one window's parts stand: its tool windows and the shares its splits give.</summary>
public sealed record WindowArrangement
{
    public IReadOnlyDictionary<string, ToolWindowPosition> ToolWindows { get; init; } = new Dictionary<string, ToolWindowPosition>();

    public IReadOnlyDictionary<string, double> Splits { get; init; } = new Dictionary<string, double>();

    /// <summary>The tool window's position; closed on the left at no size when it is unknown.</summary>
    public ToolWindowPosition PositionOf(string toolWindow) =>
        ToolWindows.TryGetValue(toolWindow, out ToolWindowPosition? position) ? position : new ToolWindowPosition();

    /// <summary>The share of the first part of the split; half when it is unknown.</summary>
    public double SplitOf(string split) => Splits.TryGetValue(split, out double share) ? share : 0.5;

    public WindowArrangement WithSplit(string split, double share) =>
        this with { Splits = new Dictionary<string, double>(Splits) { [split] = Math.Clamp(share, 0, 1) } };

    public WindowArrangement WithPosition(string toolWindow, ToolWindowPosition position) =>
        this with { ToolWindows = new Dictionary<string, ToolWindowPosition>(ToolWindows) { [toolWindow] = position } };
}
