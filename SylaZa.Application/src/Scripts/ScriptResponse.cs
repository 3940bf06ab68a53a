using System.Buffers;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using SylaZa.Domain.Sending;

namespace SylaZa.Application.Scripts;

/// <summary>
/// Exposes a received response to the scripts: its <c>code</c>, <c>status</c>, <c>responseTime</c> and <c>text</c>
/// result fields, and its headers.
/// </summary>
internal sealed class ScriptResponse
{
    private readonly ReceivedResponse received;
    private readonly string _text;

    public ScriptResponse(ReceivedResponse response)
    {
        received = response;
        // The body is decoded as UTF-8 once, up front, so every read of the text field returns the
        // same string without decoding again; invalid bytes become replacement characters.
        _text = Encoding.UTF8.GetString(received.Body.Span);
    }

    /// <summary>
    /// Unknown field names answer null rather than throwing. The response time is rounded to whole
    /// milliseconds, so 12.6 ms reads as "13".
    /// </summary>
    public string Field(string field) => field switch
    {
        "code" => received.StatusCode.ToString(CultureInfo.InvariantCulture),
        "status" => received.ReasonPhrase,
        "responseTime" => Math.Round(received.Duration.TotalMilliseconds).ToString(CultureInfo.InvariantCulture),
        "text" => _text,
        _ => null,
    };

    /// <summary>
    /// The value of one response header, case-insensitively, or null when absent.
    /// </summary>
    public string Header(string name)
    {
        // The first matching header wins, so a repeated header reports only its first value; the
        // rest are available through the headers JSON.
        return received.Headers.FirstOrDefault(header => string.Equals(header.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;
    }

    /// <summary>
    /// The response headers as one JSON document, as ordered pairs in the order the server sent them.
    /// </summary>
    public string HeadersJson => PairsJson(received.Headers.Select(header => (header.Name, header.Value)));

    /// <summary>
    /// The given ordered name, value pairs as one JSON document, as ordered pairs.
    /// </summary>
    internal static string PairsJson(IEnumerable<(string Name, string Value)> pairs)
    {
        // Writer output is built as UTF-8 bytes and decoded at the end; the writer must be
        // disposed (flushed) before the written span is read.
        var buffer = new ArrayBufferWriter<byte>();

        using (var writer = new Utf8JsonWriter(buffer))
        {
            writer.WriteStartArray();

            // Each pair becomes a two-element array, so duplicate names and their order survive,
            // which a JSON object would not keep. Two pairs give [["a","1"],["b","2"]]; no pairs
            // give [].
            foreach (var (name, value) in pairs)
            {
                writer.WriteStartArray();
                writer.WriteStringValue(name);
                writer.WriteStringValue(value);
                writer.WriteEndArray();
            }

            writer.WriteEndArray();
        }

        return Encoding.UTF8.GetString(buffer.WrittenSpan);
    }
}
