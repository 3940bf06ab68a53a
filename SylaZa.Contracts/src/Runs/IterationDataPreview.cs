namespace SylaZa.Contracts.Runs;

/// <summary>
/// The beginning of the proposed `--data` file, as read for the
/// workbench's preview.
/// </summary>
public sealed record IterationDataPreview
{
    /// <summary>The columns in file order. Empty when the file fails.</summary>
    public IReadOnlyList<string> Columns { get; init; } = [];

    /// <summary>
    /// The first rows, in file order, one position per column. Empty when
    /// the file fails.
    /// </summary>
    public IReadOnlyList<IReadOnlyList<string>> Rows { get; init; } = [];

    /// <summary>How many rows the file holds. Zero when the file fails.</summary>
    public int Count { get; init; }

    /// <summary>
    /// When the file could not be read, why it was refused. Null for a file
    /// that opened and held.
    /// </summary>
    public IterationDataRefusal? Refusal { get; init; }
}
