using Jalronor.Sdk.Desktop.Records;

namespace SylaZa.Contracts.Runs;

/// <summary>
/// A data file refused while reading it. <see cref="Reason"/> says why,
/// <see cref="Line"/> names the line for a
/// <see cref="IterationDataRefusalReason.BadLine"/>, and
/// <see cref="Column"/> names the column for a
/// <see cref="IterationDataRefusalReason.MissingColumn"/>.
/// </summary>
public sealed record IterationDataRefusal
{
    /// <summary>Why the file was refused.</summary>
    public required IterationDataRefusalReason Reason { get; init; }

    /// <summary>
    /// The 1-based line for a <see cref="IterationDataRefusalReason.BadLine"/>,
    /// when the fault names one.
    /// </summary>
    public int? Line { get; init; }

    /// <summary>The fault the record reader reported, when there is one.</summary>
    public RecordFileFault? Fault { get; init; }

    /// <summary>The name of the missing column, when the file is missing one.</summary>
    public string? Column { get; init; }
}
