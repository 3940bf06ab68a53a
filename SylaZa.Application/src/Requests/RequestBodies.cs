using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Requests;

namespace SylaZa.Application.Requests;

/// <summary>Reads and lays out a request body.</summary>
public static class RequestBodies
{
    private static readonly JsonWriterOptions Indented = new()
    {
        Indented = true,
        IndentSize = 2,
        NewLine = "\n",
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>The place the text stops being JSON, when it stops being JSON.</summary>
    public static JsonPosition? JsonError(string json)
        => JsonText.BreakOf(json) is { } breakIn
            ? new JsonPosition { Line = breakIn.Line, Column = breakIn.Column }
            : null;

    /// <summary>Whether the text can be laid out.</summary>
    public static bool CanFormat(string json) => !string.IsNullOrWhiteSpace(json) && JsonError(json) is null;

    /// <summary>What the text says of itself.</summary>
    /// <remarks>An empty body is fine; nothing has to be sent.</remarks>
    public static JsonBodyReading Read(string json)
    {
        ArgumentNullException.ThrowIfNull(json);
        // Whitespace-only text counts as blank and is never parsed.
        if (string.IsNullOrWhiteSpace(json))
        {
            return JsonBodyReading.Blank;
        }

        var error = JsonError(json);
        return new JsonBodyReading { Error = error, CanFormat = error is null };
    }

    /// <summary>The text laid out, with two spaces to an indent.</summary>
    /// <remarks>The numbers stay the numbers they were, not the numbers a guess says they are.</remarks>
    public static string FormatJson(string json)
    {
        ArgumentNullException.ThrowIfNull(json);
        // Parse throws a JsonException on text that is not JSON, so callers check CanFormat first.
        using var document = JsonDocument.Parse(json);
        using var buffer = new MemoryStream();
        // The writer is disposed before the buffer is read, so its output is flushed in full.
        using (var writer = new Utf8JsonWriter(buffer, Indented))
        {
            document.RootElement.WriteTo(writer);
        }

        // GetBuffer returns the whole backing array, which can run past the written bytes; Length
        // bounds the read.
        return Encoding.UTF8.GetString(buffer.GetBuffer(), 0, (int)buffer.Length);
    }
}
