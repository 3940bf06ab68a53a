/*
 * Reads a run's iteration data file, as CSV or JSON Lines, into rows, and reports each checked
 * failure as a refusal value rather than an exception. Both public methods share one scanning
 * routine: it checks the file size before opening, turns each record into a row, validates its
 * column names and enforces the row limit. ReadAsync keeps every row, while PreviewAsync keeps
 * only the first few but counts them all.
 */
using System.Runtime.CompilerServices;
using SylaZa.Contracts.Runs;
using SylaZa.Domain.Runs;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Records;

namespace SylaZa.Application.Runs;

/// <summary>Iteration data read through the machine files side effect.</summary>
internal sealed class IterationDataReader
{
    private const long MaxFileBytes = IterationData.MaximumBytes;

    private readonly IMachineFiles _files;

    public IterationDataReader(IMachineFiles files)
    {
        ArgumentNullException.ThrowIfNull(files);
        _files = files;
    }

    /// <summary>Whole iteration data, in first row order.</summary>
    public async Task<(IterationData? Data, IterationDataRefusal? Refusal)> ReadAsync(string path, CancellationToken cancellationToken)
    {
        List<IterationRow> rows = [];
        // Rows are collected through the callback; on a refusal the partly filled list is
        // discarded and no data is returned.
        IterationDataRefusal? refusal = await ScanAsync(path, rows.Add, cancellationToken).ConfigureAwait(false);
        if (refusal is not null)
        {
            return (null, refusal);
        }
        return (new IterationData(rows), null);
    }

    /// <summary>The column names with a bounded number of rows in first row order.</summary>
    public async Task<IterationDataPreview> PreviewAsync(string path, int count, CancellationToken cancellationToken)
    {
        int lines = 0;
        IReadOnlyList<string>? header = null;
        // Math.Max keeps the initial capacity non-negative; a negative count then keeps no rows,
        // because rows.Count < count is never true.
        List<IterationRow> rows = new(Math.Max(0, count));
        IterationDataRefusal? refusal = await ScanAsync(path, (row, entry) =>
        {
            // Every scanned row is counted, not only the kept ones, so a preview of 5 from a
            // 120-row file returns 5 rows with Count 120.
            lines++;
            // The first non-null header wins, so later entries cannot change the column order.
            header ??= entry.Header;
            if (rows.Count < count)
            {
                rows.Add(row);
            }
        }, cancellationToken).ConfigureAwait(false);
        if (refusal is not null)
        {
            return new IterationDataPreview { Refusal = refusal };
        }
        // Without a header, columns are the distinct names of the kept rows, compared ordinally,
        // in first-seen order.
        IReadOnlyList<string> columns = header ?? [.. rows.SelectMany(row => row.Names).Distinct(StringComparer.Ordinal)];
        // Each kept row is laid out in column order, and a column the row lacks becomes an empty
        // string.
        return new IterationDataPreview
        {
            Columns = columns,
            Rows = rows.Select(IReadOnlyList<string> (row) => [.. columns.Select(column => row.TextOf(column) ?? string.Empty)]).ToList(),
            Count = lines,
        };
    }

    private Task<IterationDataRefusal?> ScanAsync(string path, Action<IterationRow> read, CancellationToken cancellationToken)
        => ScanAsync(path, (row, _) => read(row), cancellationToken);

    /// <summary>
    /// Reads every record from the file and through <paramref name="read"/>. Reading more than
    /// ten thousand rows is a refusal rather than a silent truncation.
    /// </summary>
    private async Task<IterationDataRefusal?> ScanAsync(string path, Action<IterationRow, RecordFileEntry> read, CancellationToken cancellationToken)
    {
        MachineFileReading<MachineFileInfo> info = await _files.InfoAsync(path, cancellationToken).ConfigureAwait(false);
        if (info.Refusal is { } infoRefusal)
        {
            return Refused(infoRefusal);
        }
        // Checking the reported size first means an oversized file is refused without being opened
        // or read.
        if (info.Content.Length > MaxFileBytes)
        {
            return new IterationDataRefusal { Reason = IterationDataRefusalReason.TooLarge };
        }
        MachineFileReading<MachineFileStream> opened = await _files.OpenReadAsync(path, cancellationToken).ConfigureAwait(false);
        if (opened.Refusal is { } openRefusal)
        {
            return Refused(openRefusal);
        }
        // await using disposes the stream on every exit, including the early refusal returns
        // inside the loop.
        await using MachineFileStream stream = opened.Content;
        int rows = 0;
        await foreach (RecordFileEntry entry in RecordFileReader.ReadAsync(stream.Content, FormatOf(path), cancellationToken).ConfigureAwait(false))
        {
            (IterationRow? row, IterationDataRefusal? refusal) = RowOf(entry);
            if (refusal is not null)
            {
                return refusal;
            }
            // The count rises only after RowOf succeeds and is checked before the callback, so the
            // row past the limit never reaches read.
            if (++rows > IterationData.MaximumRows)
            {
                return new IterationDataRefusal { Reason = IterationDataRefusalReason.TooManyRows };
            }
            // RowOf returns either a row or a refusal, so row is non-null here.
            read(row!, entry);
        }
        // A file that yields no records is refused as Empty rather than returned as zero rows.
        return rows == 0 ? new IterationDataRefusal { Reason = IterationDataRefusalReason.Empty } : null;
    }

    private static (IterationRow? Row, IterationDataRefusal? Refusal) RowOf(RecordFileEntry entry)
    {
        if (entry.Fault is { } fault)
        {
            return (null, new IterationDataRefusal { Reason = IterationDataRefusalReason.InvalidRecord, Line = entry.Line, Fault = fault });
        }
        List<KeyValuePair<string, System.Text.Json.JsonElement>>? pairs = null;
        if (entry.Cells is { } cells)
        {
            pairs = [];
            // CSV cells are paired with header names by position and converted to JsonElement, so
            // both formats produce the same key-value shape.
            pairs.AddRange(entry.Header.Select((column, at) => KeyValuePair.Create(column, System.Text.Json.JsonSerializer.SerializeToElement(cells[at]))));
        }
        else if (entry.Record is { ValueKind: System.Text.Json.JsonValueKind.Object } record)
        {
            pairs = [];
            pairs.AddRange(record.EnumerateObject().Select(property => KeyValuePair.Create(property.Name, property.Value)));
        }
        if (pairs is null)
        {
            return (null, new IterationDataRefusal { Reason = IterationDataRefusalReason.NotAnObject, Line = entry.Line });
        }

        // Only the first name that fails IsColumnName is reported.
        string? name = pairs.Select(value => value.Key).FirstOrDefault(name => !IterationData.IsColumnName(name));
        return name is null
            ? (new IterationRow(pairs), null)
            : (null, new IterationDataRefusal { Reason = IterationDataRefusalReason.InvalidColumn, Column = name });
    }

    /// <summary>A file with the .csv extension is read as CSV; any other as JSON Lines.</summary>
    private static RecordFileFormat FormatOf(string path)
        => string.Equals(Path.GetExtension(path), ".csv", StringComparison.OrdinalIgnoreCase)
            ? RecordFileFormat.Csv
            : RecordFileFormat.JsonLines;

    /// <summary>
    /// OutsideRoots maps to Denied and NotAFile to Unavailable; any other file refusal is reported
    /// as NotFound.
    /// </summary>
    private static IterationDataRefusal Refused(MachineFileRefusal refusal)
        => new()
        {
            Reason = refusal switch
            {
                MachineFileRefusal.OutsideRoots => IterationDataRefusalReason.Denied,
                MachineFileRefusal.NotAFile => IterationDataRefusalReason.Unavailable,
                _ => IterationDataRefusalReason.NotFound,
            },
        };
}
