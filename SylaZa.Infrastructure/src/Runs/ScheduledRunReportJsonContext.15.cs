using System.Text.Json.Serialization;
using SylaZa.Contracts.Runs;

namespace SylaZa.Infrastructure.Runs;

/// <summary>
/// <see cref="ScheduledRunReport"/> の source generator context。
/// </summary>
[JsonSourceGenerationOptions(
    JsonSerializerDefaults.Web,
    WriteIndented = true,
    UseStringEnumConverter = true)]
[JsonSerializable(typeof(ScheduledRunReport))]
internal sealed partial class ScheduledRunReportJsonContext : JsonSerializerContext;
