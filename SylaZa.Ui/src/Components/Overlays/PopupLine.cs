using Jalronor.Sdk.Ui.Primitives.Feedback;
using SylaZa.Ui.Primitives.Feedback;

namespace SylaZa.Ui.Components.Overlays;

/// <summary>
/// One activatable line of a popup: "New project…", or a project to switch to. <see cref="Id"/>
/// round-trips back through the select callback, so for the selector it is the project id —
/// never positional, so a filter or a reorder can't hand you the wrong row. The two never meet
/// (unproven-never-checks): the theme and shortcuts consumers own writing theirs.
/// </summary>
public sealed record PopupLine
{
    /// <summary>
    /// Being a record, two lines are equal only when every property matches, not by Id alone.
    /// </summary>
    public required string Id { get; init; }
    /// <summary>
    /// Required like Id: every line must set both at construction.
    /// </summary>
    public required string Label { get; init; }

    /// <summary>
    /// An icon in the v2 set. Empty collapses the track: a theme line or a red-cross row must
    /// not leave a hole where a glyph should be.
    /// </summary>
    public string Icon { get; init; } = "";

    /// <summary>
    /// The project's two letters, drawn inside a project colour mark. Empty means no mark: the
    /// mark is a project thing, so <see cref="ProjectColor"/> alone never draws it.
    /// </summary>
    public string ProjectInitials { get; init; } = "";
    /// <summary>
    /// Defaults to Cobalt, so a line given initials but no colour still draws a coloured mark.
    /// </summary>
    public ProjectColor ProjectColor { get; init; } = ProjectColor.Cobalt;

    /// <summary>null = no checkmark at all; true/false = proven/unproven.</summary>
    public bool? Checked { get; init; }

    /// <summary>A hairline above this line — the tick zone closing the list at the trailing edge.</summary>
    public bool SeparatorBefore { get; init; }
    public bool Disabled { get; init; }

    /// <summary>A status word at the trailing edge (pro/free), in place of a grey third line.</summary>
    public string Hint { get; init; } = "";
}
