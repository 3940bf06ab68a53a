#nullable enable

using System.Text.Json;
using System.Text.Json.Serialization;
using SylaZa.Contracts.Runs;

namespace SylaZa.Infrastructure.Runs;

/// <summary>
/// Source-generated System.Text.Json metadata for the run-report wire format
/// (AOT-compatible: no reflection-based serialization). Parse the report
/// with <c>JsonSerializer.Deserialize(content, ScheduledRunReportJsonContext.Default.ScheduledRunReport)</c>.
/// </summary>
[JsonSourceGenerationOptions(
    JsonSerializerDefaults.Web,
    WriteIndented = true,
    UseStringEnumConverter = true)]
[JsonSerializable(typeof(ScheduledRunReport))]
internal sealed partial class ScheduledRunReportJsonContext : JsonSerializerContext;
