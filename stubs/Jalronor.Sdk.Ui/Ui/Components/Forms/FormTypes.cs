// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
namespace Jalronor.Sdk.Ui.Components.Forms;

/// <summary>One row of a key-value table.</summary>
public sealed record KeyValueRow
{
    public required string Name { get; init; }
    public required string Value { get; init; }
    public bool Enabled { get; init; } = true;
    public string Description { get; init; } = "";
    public bool Secret { get; init; }
    public KeyValueRowKind Kind { get; init; }
}

/// <summary>Whether a row's value is text or a file path.</summary>
public enum KeyValueRowKind
{
    Text,
    File,
}

/// <summary>What is said about one row: an error on its name, a hint.</summary>
public sealed record KeyValueCheck
{
    public static KeyValueCheck None { get; } = new();
    public string? NameError { get; init; }
    public string? Hint { get; init; }
}

/// <summary>A column of a key-value table.</summary>
public enum KeyValueColumn
{
    Name,
    Value,
    Description,
}

/// <summary>A suggestion offered while a cell is typed in.</summary>
public sealed record KeyValueSuggestion
{
    public required string Text { get; init; }
    public string? Description { get; init; }
}

/// <summary>A row shown above the editable rows that cannot be edited.</summary>
public sealed record KeyValueFixedRow
{
    public required string Key { get; init; }
    public required string Name { get; init; }
    public required string Value { get; init; }

    /// <summary>Whether its value may not be edited even where fixed rows may.</summary>
    public bool ReadOnly { get; init; }

    /// <summary>Whether it is struck through: set, but overridden.</summary>
    public bool Struck { get; init; }

    /// <summary>Said when the row is hovered.</summary>
    public string? Title { get; init; }

    /// <summary>The words of the link to where it is set; null: the name is the link.</summary>
    public string? Link { get; init; }
}
