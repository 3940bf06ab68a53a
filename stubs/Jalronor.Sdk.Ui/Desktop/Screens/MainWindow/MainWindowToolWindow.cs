// Stand-in for the maker's desktop UI kit (Jalronor.Sdk.Desktop.Ui): written from its callers in SylaZa.Ui.
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Desktop.Ui.Screens.MainWindow;

/// <summary>One tool window of a main window: docked beside the editor, shown and hidden from the window's stripe.</summary>
public sealed record MainWindowToolWindow
{
    /// <summary>The name its place in the window's arrangement is kept under.</summary>
    public required string Name { get; init; }

    public required string Title { get; init; }

    /// <summary>The name of its icon.</summary>
    public string? Icon { get; init; }

    /// <summary>Whether the title is left out of its header (its tabs stand in for it).</summary>
    public bool TitleHidden { get; init; }

    /// <summary>Whether its content scrolls itself, so the tool window does not.</summary>
    public bool ScrollsItself { get; init; }

    /// <summary>Whether its stripe button wears a badge.</summary>
    public bool Badge { get; init; }

    /// <summary>What the badge says to a screen reader.</summary>
    public string? BadgeLabel { get; init; }

    /// <summary>Tabs shown in its header.</summary>
    public RenderFragment? Tabs { get; init; }

    /// <summary>Actions shown at the end of its header.</summary>
    public RenderFragment? Actions { get; init; }

    public required RenderFragment Content { get; init; }
}
