using System.Text.Json;
using System.Text.Json.Serialization;

namespace SylaZa.Infrastructure.Runs;

/// <summary>
/// Source-generated JSON context for scheduled run reports.
/// </summary>
[JsonSourceGenerationOptions(
    JsonSerializerDefaults.Web,
    WriteIndented = true,
    UseStringEnumConverter = true)]
[JsonSerializable(typeof(Contracts.Runs.ScheduledRunReport))]
internal sealed partial class ScheduledRunReportJsonContext : JsonSerializerContext;
