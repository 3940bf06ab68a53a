// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>One cell of a popup's list: a line or a separator.</summary>
public abstract record PopupCell;

/// <summary>A hairline between groups of lines.</summary>
public sealed record PopupSeparator : PopupCell;

/// <summary>One line a person can choose; its Key comes back through OnChoose.</summary>
public sealed record PopupLine : PopupCell
{
    public required string Key { get; init; }
    public required string Label { get; init; }
    /// <summary>A word of what the line does now, carried on the line's element.</summary>
    public string? Value { get; init; }
    public string? Icon { get; init; }
    /// <summary>Why the line cannot be chosen now; null when it can.</summary>
    public string? Unavailable { get; init; }
    /// <summary>null: no checkmark; true/false: checked or not.</summary>
    public bool? Checked { get; init; }
    /// <summary>Lines of one group are checked one at a time (a radio group).</summary>
    public string? Group { get; init; }
    public KeyShortcut? Shortcut { get; init; }
    /// <summary>A project mark drawn before the label.</summary>
    public PopupLineProject? Project { get; init; }
    /// <summary>A flyout of further cells.</summary>
    public IReadOnlyList<PopupCell>? Children { get; init; }
}

/// <summary>The project mark of a line: its initials on its colour.</summary>
public sealed record PopupLineProject
{
    public required string Initials { get; init; }
    public ProjectColor Color { get; init; }
}

/// <summary>Where a popup opens: beside an element (by id) or at a point of the page.</summary>
public sealed record PopupOrigin
{
    public string? AnchorId { get; private init; }
    public double X { get; private init; }
    public double Y { get; private init; }

    public static PopupOrigin Beside(string anchorId) => new() { AnchorId = anchorId };
    public static PopupOrigin At(double X, double Y) => new() { X = X, Y = Y };
}

/// <summary>What an alert is about.</summary>
public enum AlertKind
{
    Info,
    Question,
    Warning,
    Danger,
}
