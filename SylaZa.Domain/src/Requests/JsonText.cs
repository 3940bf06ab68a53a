using System.Text;
using System.Text.Json;

namespace SylaZa.Domain.Requests;

/// <summary>Where a piece of JSON text goes wrong — a fact about the text alone.</summary>
/// <remarks>
/// <see cref="System.Text.Json.JsonDocument.Parse(string, JsonDocumentOptions)"/> only says where it stopped, through
/// <see cref="JsonException"/>'s line and byte positions, so <see cref="BreakOf"/> is the single place
/// that translates them into the line and column an editor works in.
/// </remarks>
public static class JsonText
{
    /// <summary>Where <paramref name="json"/> ceases to be valid JSON — the 1-based <c>(line,
    /// column)</c> the parser gave up at — or <see langword="null"/> where it parses, or where there
    /// is nothing written for that to be a fault of.</summary>
    /// <remarks>
    /// The column is in characters, not the UTF-8 bytes the parser counts its faults in.
    /// </remarks>
    public static (int Line, int Column)? BreakOf(string json)
    {
        ArgumentNullException.ThrowIfNull(json);

        // Empty or whitespace-only text counts as nothing written and has no break, even though
        // the parser would reject it.
        if (string.IsNullOrWhiteSpace(json)) return null;

        try
        {
            using var _ = JsonDocument.Parse(json);
            return null;
        }
        catch (JsonException exception)
        {
            return PositionOf(json, exception);
        }
    }

    private static (int Line, int Column) PositionOf(string json, JsonException exception)
    {
        // The exception's line and byte position are zero-based; a missing value is taken as 0.
        var line = (int)(exception.LineNumber ?? 0);
        var position = (int)(exception.BytePositionInLine ?? 0);

        var lines = json.Split('\n');
        // A line past the end of the text gives an empty line, so the column falls back to 1.
        var text = line < lines.Length ? lines[line] : string.Empty;

        // The parser counts the position in bytes; the characters before it are counted instead.
        var bytes = Encoding.UTF8.GetBytes(text);
        // The byte offset is capped at the line's length. For example, on the line "é}" a break at
        // byte 2 covers the two bytes of é, so the column becomes 2 rather than 3.
        var column = Encoding.UTF8.GetCharCount(bytes, 0, Math.Min(position, bytes.Length));

        return (Line: line + 1, Column: column + 1);
    }
}
