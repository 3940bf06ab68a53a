// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Records), not to be had: written from its callers.
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace Jalronor.Sdk.Desktop.Records;

/// <summary>Reads the records of a CSV or JSON Lines file one at a time. Blank lines hold no record;
/// the first record that cannot be read is given with its fault and ends the reading.</summary>
public static class RecordFileReader
{
    /// <summary>The longest record read, in characters.</summary>
    public const int MaximumRecordLength = 1024 * 1024;

    public static IAsyncEnumerable<RecordFileEntry> ReadAsync(Stream content, RecordFileFormat format, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(content);
        return format == RecordFileFormat.Csv ? CsvAsync(content, cancellationToken) : JsonLinesAsync(content, cancellationToken);
    }

    private static async IAsyncEnumerable<RecordFileEntry> JsonLinesAsync(Stream content, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        using var reader = new StreamReader(content, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, leaveOpen: true);
        int number = 0;
        while (await reader.ReadLineAsync(cancellationToken).ConfigureAwait(false) is { } line)
        {
            number++;
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }
            if (line.Length > MaximumRecordLength)
            {
                yield return new RecordFileEntry { Line = number, Fault = RecordFileFault.TooLarge };
                yield break;
            }

            JsonElement? record = null;
            try
            {
                using JsonDocument document = JsonDocument.Parse(line);
                record = document.RootElement.Clone();
            }
            catch (JsonException)
            {
            }
            if (record is null)
            {
                yield return new RecordFileEntry { Line = number, Fault = Unclosed(line) ? RecordFileFault.UnclosedList : RecordFileFault.InvalidJson };
                yield break;
            }
            yield return new RecordFileEntry { Line = number, Record = record };
        }
    }

    /// <summary>Whether an object or array opened on the line is still open at its end.</summary>
    private static bool Unclosed(string line)
    {
        int depth = 0;
        bool quoted = false;
        for (int at = 0; at < line.Length; at++)
        {
            char c = line[at];
            if (quoted)
            {
                if (c == '\\') at++;
                else if (c == '"') quoted = false;
            }
            else if (c == '"') quoted = true;
            else if (c is '{' or '[') depth++;
            else if (c is '}' or ']') depth--;
        }
        return depth > 0;
    }

    private static async IAsyncEnumerable<RecordFileEntry> CsvAsync(Stream content, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        using var reader = new StreamReader(content, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, leaveOpen: true);
        var chars = new CharSource(reader);
        IReadOnlyList<string>? header = null;
        int line = 1;
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            int start = line;
            var cells = new List<string>();
            var cell = new StringBuilder();
            int length = 0;
            bool quoted = false, wasQuoted = false, any = false, ended = false;
            RecordFileFault? fault = null;
            while (true)
            {
                int next = await chars.ReadAsync(cancellationToken).ConfigureAwait(false);
                if (next < 0)
                {
                    ended = true;
                    if (quoted) fault = RecordFileFault.UnclosedQuote;
                    break;
                }
                char c = (char)next;
                any = true;
                if (++length > MaximumRecordLength)
                {
                    fault = RecordFileFault.TooLarge;
                    break;
                }
                if (quoted)
                {
                    if (c == '"')
                    {
                        if (await chars.PeekAsync(cancellationToken).ConfigureAwait(false) == '"')
                        {
                            await chars.ReadAsync(cancellationToken).ConfigureAwait(false);
                            cell.Append('"');
                        }
                        else quoted = false;
                    }
                    else
                    {
                        if (c == '\n') line++;
                        cell.Append(c);
                    }
                }
                else if (c == '"' && cell.Length == 0 && !wasQuoted) quoted = wasQuoted = true;
                else if (c == ',')
                {
                    cells.Add(cell.ToString());
                    cell.Clear();
                    wasQuoted = false;
                }
                else if (c is '\r' or '\n')
                {
                    if (c == '\r' && await chars.PeekAsync(cancellationToken).ConfigureAwait(false) == '\n')
                    {
                        await chars.ReadAsync(cancellationToken).ConfigureAwait(false);
                    }
                    line++;
                    break;
                }
                else cell.Append(c);
            }

            if (fault is { } found)
            {
                yield return new RecordFileEntry { Line = start, Header = header, Fault = found };
                yield break;
            }
            bool blank = cells.Count == 0 && cell.Length == 0 && !wasQuoted;
            if (!blank)
            {
                cells.Add(cell.ToString());
                if (header is null)
                {
                    header = cells;
                }
                else if (cells.Count != header.Count)
                {
                    yield return new RecordFileEntry { Line = start, Header = header, Fault = RecordFileFault.CellCount };
                    yield break;
                }
                else
                {
                    yield return new RecordFileEntry { Line = start, Header = header, Cells = cells };
                }
            }
            if (ended || !any)
            {
                yield break;
            }
        }
    }

    /// <summary>The characters of a reader one at a time, with one of look-ahead.</summary>
    private sealed class CharSource(StreamReader reader)
    {
        private readonly char[] _buffer = new char[8192];
        private int _at;
        private int _count;

        public async ValueTask<int> ReadAsync(CancellationToken cancellationToken)
        {
            int next = await PeekAsync(cancellationToken).ConfigureAwait(false);
            if (next >= 0) _at++;
            return next;
        }

        public async ValueTask<int> PeekAsync(CancellationToken cancellationToken)
        {
            if (_at == _count)
            {
                _count = await reader.ReadAsync(_buffer.AsMemory(), cancellationToken).ConfigureAwait(false);
                _at = 0;
                if (_count == 0) return -1;
            }
            return _buffer[_at];
        }
    }
}
