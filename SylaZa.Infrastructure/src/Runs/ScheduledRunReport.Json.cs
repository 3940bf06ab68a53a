using SylaZa.Contracts.Runs;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SylaZa.Infrastructure.Runs;

/// <summary>
/// Source-generated serialization metadata for <see cref="ScheduledRunReport"/>, written with web defaults,
/// indented output and enums as strings.
/// </summary>
[JsonSourceGenerationOptions(
    JsonSerializerDefaults.Web,
    WriteIndented = true,
    UseStringEnumConverter = true)]
[JsonSerializable(typeof(ScheduledRunReport))]
internal sealed partial class ScheduledRunReportJsonContext : JsonSerializerContext;
