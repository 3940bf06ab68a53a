// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>Whether a splitter's bar stands upright (panes side by side) or lies flat (panes stacked).</summary>
public enum SplitterOrientation
{
    Horizontal,
    Vertical,
}

/// <summary>Which pane the splitter's size measures.</summary>
public enum SplitterSide
{
    Before,
    End,
}

/// <summary>What a splitter's size is measured in.</summary>
public enum SplitterScale
{
    Pixels,
    Share,
}

/// <summary>The smallest, largest and first size of a splitter's pane, in pixels.</summary>
public sealed record SplitterLimits
{
    public required int Minimum { get; init; }
    public required int Maximum { get; init; }
    public required int Default { get; init; }

    /// <summary>The size kept within the limits (the minimum wins when the limits cross).</summary>
    public int Clamp(int size) => Math.Max(Minimum, Math.Min(Maximum, size));
}

/// <summary>One entry of a status bar's breadcrumb.</summary>
public sealed record StatusBarEntry
{
    public required string Key { get; init; }
    public required string Text { get; init; }
    /// <summary>What opens when the entry is taken, given what closes it; null when it is plain text.</summary>
    public Func<EventCallback, RenderFragment>? Popup { get; init; }
    /// <summary>What taking the entry does.</summary>
    public EventCallback OnClick { get; init; }
}

/// <summary>One choice of a header choice.</summary>
public sealed record HeaderChoiceOption
{
    public required string Key { get; init; }
    public required string Label { get; init; }
}

/// <summary>Where a tool window stands.</summary>
public enum ToolWindowPlacement
{
    Start,
    End,
    Bottom,
}

/// <summary>One project a switcher lists.</summary>
public sealed record ProjectSwitcherEntry
{
    public required string Key { get; init; }
    public required string Name { get; init; }
    public required string Initials { get; init; }
    public Primitives.Feedback.ProjectColor Color { get; init; }
    /// <summary>A line under the name (how much it holds...); null shows none.</summary>
    public string? Detail { get; init; }
}

/// <summary>One tab of an editor's tab strip.</summary>
public sealed record EditorTabItem
{
    public required string Key { get; init; }
    public required string Label { get; init; }
    /// <summary>What is drawn before the label (a method badge...).</summary>
    public RenderFragment? Before { get; init; }
    /// <summary>Whether the tab holds changes not saved.</summary>
    public bool Modified { get; init; }
    /// <summary>The id of the panel the tab controls (aria-controls).</summary>
    public string? Controls { get; init; }
}
