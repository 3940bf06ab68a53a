using System.Text.Json;
using System.Text.Json.Serialization;
using SylaZa.Contracts.Runs;
using SylaZa.Contracts.Schemas;
using SylaZa.Contracts.Scripts;

namespace SylaZa.Infrastructure.Runs;

/// <summary>
/// Source-generated JSON context for the scheduled run report (`ScheduledRunReport`).
/// Uses the web defaults, writes indented output and writes enums as strings.
/// </summary>
[JsonSourceGenerationOptions(
    JsonSerializerDefaults.Web,
    WriteIndented = true,
    UseStringEnumConverter = true)]
[JsonSerializable(typeof(ScheduledRunReport))]
internal sealed partial class ScheduledRunReportJsonContext : JsonSerializerContext;
