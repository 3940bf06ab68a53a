using SylaZa.Contracts.Runs;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SylaZa.Infrastructure.Runs;

/// <summary>
/// Source-generated JSON context for <see cref="ScheduledRunReport"/> and its nested types.
/// </summary>
[JsonSourceGenerationOptions(
    JsonSerializerDefaults.Web,
    WriteIndented = true,
    UseStringEnumConverter = true)]
[JsonSerializable(typeof(ScheduledRunReport))]
internal sealed partial class ScheduledRunReportJsonContext : JsonSerializerContext;
