namespace SylaZa.Ui.Primitives.Navigation;

using Jalronor.Sdk.Ui.Primitives.Feedback;
using SylaZa.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;

/// <summary>A control-bar dropdown: a button whose caret opens a menu. Purely declarative: the host owns the open state and positions the menu.</summary>
public sealed partial class HeaderDropdown
{
    /// <summary>The chip's text.</summary>
    [Parameter, EditorRequired] public required string Label { get; set; }

    /// <summary>The button's element id, when the host positions its menu.</summary>
    [Parameter] public string? Id { get; set; }

    /// <summary>Whether the menu is open.</summary>
    [Parameter] public bool Expanded { get; set; }

    /// <summary>Draw a project badge with these initials as the chip's leading icon, in place of <see cref="Icon"/>.</summary>
    [Parameter] public string? ProjectInitials { get; set; }

    /// <summary>The <see cref="ProjectColor"/> the badge draws in; defaults to Cobalt.</summary>
    [Parameter] public ProjectColor ProjectColor { get; set; } = ProjectColor.Cobalt;

    /// <summary>Draw this icon beside the label when no project badge is in effect.</summary>
    [Parameter] public string? Icon { get; set; }

    /// <summary>Use the light face, for a header bar that already carries the shade backdrop.</summary>
    [Parameter] public bool Light { get; set; }

    /// <summary>Raised when the chip is clicked — the host toggles <see cref="Expanded"/> and the menu.</summary>
    [Parameter] public EventCallback OnClick { get; set; }
}
