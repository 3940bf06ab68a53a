// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Records), not to be had: written from its callers.
using System.Text.Json;

namespace Jalronor.Sdk.Desktop.Records;

/// <summary>One record of a file: its cells (CSV) or its value (JSON Lines), or the fault that kept it from being read.</summary>
public sealed record RecordFileEntry
{
    /// <summary>The line of the file the record starts on, counted from 1.</summary>
    public required int Line { get; init; }

    /// <summary>The column names of a CSV file; null for JSON Lines.</summary>
    public IReadOnlyList<string>? Header { get; init; }

    /// <summary>The record's cells, one per column, when the file is CSV and the record was read.</summary>
    public IReadOnlyList<string>? Cells { get; init; }

    /// <summary>The record's value, when the file is JSON Lines and the record was read.</summary>
    public JsonElement? Record { get; init; }

    /// <summary>Why the record could not be read; null when it was.</summary>
    public RecordFileFault? Fault { get; init; }
}
