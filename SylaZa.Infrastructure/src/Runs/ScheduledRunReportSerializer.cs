using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using SylaZa.Contracts.Runs;

namespace SylaZa.Infrastructure.Runs;

/// <summary>
/// Serializes a <see cref="ScheduledRunReport"/> to indented, source-generated JSON.
/// </summary>
public static class ScheduledRunReportSerializer
{
    /// <summary>Serializes the report to a JSON string.</summary>
    public static string Serialize(ScheduledRunReport report)
        => JsonSerializer.Serialize(report, ScheduledRunReportJsonContext.Default.ScheduledRunReport);

    /// <summary>Serializes the report to UTF-8 JSON bytes, for UTF-8 stream and file sinks.</summary>
    public static byte[] SerializeToUtf8Bytes(ScheduledRunReport report)
    {
        // Encoding with the identifier flag false writes no byte order mark, so the bytes are
        // plain UTF-8 JSON with no preamble.
        var utf8 = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
        // The report is serialized to a string first and then encoded, so the bytes match
        // Serialize output exactly, including indentation and web-style naming.
        return utf8.GetBytes(Serialize(report));
    }
}

internal sealed partial class ScheduledRunReportJsonContext : JsonSerializerContext;
