namespace SylaZa.Ui.Components.Runs;

/// <summary>
/// What a run does, carried to the request: which steps to skip, how many iterations, the
/// pause between them, when to stop early.
/// </summary>
public sealed record RunOptions
{
    /// <summary>The steps left off this run.</summary>
    public required IReadOnlySet<Guid> Unchecked { get; init; }

    /// <summary>How many times the whole collection runs.</summary>
    public required int Iterations { get; init; }

    /// <summary>The pause after each step before the next one.</summary>
    public required TimeSpan Delay { get; init; }

    /// <summary>Stop the iteration at its first step that did not pass.</summary>
    public required bool StopOnFirstFailure { get; init; }

    /// <summary>
    /// The CSV file of rows to iterate over, one iteration per data row, with its path as given.
    /// </summary>
    public string? DataFile { get; init; }

    /// <summary>
    /// The number of steps the run takes.
    /// </summary>
    public required int Steps { get; init; }
}
