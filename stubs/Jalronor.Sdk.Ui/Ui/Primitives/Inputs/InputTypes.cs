// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
namespace Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>One choice of a dropdown or combobox.</summary>
public sealed record DropdownOption
{
    public required string Value { get; init; }
    public required string Label { get; init; }
}

/// <summary>One segment of a segmented control.</summary>
public sealed record SegmentedOption
{
    public required string Value { get; init; }
    public required string Label { get; init; }
}

/// <summary>The kind of text a text field takes.</summary>
public enum TextFieldType
{
    Text,
    Number,
    Password,
}

/// <summary>How a search field looks.</summary>
public enum SearchFieldVariant
{
    Stored,
    Quiet,
}

/// <summary>How a field finds the marked spans of its text, and what it says about one.</summary>
public sealed record TextMarks
{
    public required Func<string, CancellationToken, Task<IReadOnlyList<TextMark>>> Find { get; init; }
    public required Func<TextMark, string, CancellationToken, Task<TextMarkDescription?>> Describe { get; init; }
}

/// <summary>A marked span of a field's text.</summary>
public sealed record TextMark
{
    public required int Start { get; init; }
    public required int Length { get; init; }
    public TextMarkTone Tone { get; init; }

    /// <summary>Where the span ends: one past its last character.</summary>
    public int End => Start + Length;
}

/// <summary>How a marked span is coloured.</summary>
public enum TextMarkTone
{
    Variable,
    Unknown,
}

/// <summary>What is said about a marked span when it is pointed at.</summary>
public sealed record TextMarkDescription
{
    public required string Title { get; init; }
    public IReadOnlyList<TextMarkLine> Lines { get; init; } = [];
    public TextMarkAction? Action { get; init; }
}

/// <summary>A link offered in a mark's description.</summary>
public sealed record TextMarkAction
{
    public required string Label { get; init; }
    public Microsoft.AspNetCore.Components.EventCallback OnClick { get; init; }
}

/// <summary>One line of a mark's description.</summary>
public sealed record TextMarkLine
{
    public required string Text { get; init; }

    /// <summary>Whether the line is shown in a fixed-width font (a value, not words).</summary>
    public bool Monospace { get; init; }
}
