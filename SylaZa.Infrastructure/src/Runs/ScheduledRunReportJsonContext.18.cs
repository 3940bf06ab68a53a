using System.Text.Json;
using System.Text.Json.Serialization;

using SylaZa.Contracts.Runs;

namespace SylaZa.Infrastructure.Runs;

/// <summary>
/// Source-generated JSON context for <see cref="ScheduledRunReport"/>.
/// The refusal requests, their cookies, the sent requests, the responses and
/// every outcome tree are reachable from the report root and each is emitted
/// here. Indented output on the web defaults; enums as their names. Member
/// names are camelCase.
/// </summary>
[JsonSourceGenerationOptions(
    JsonSerializerDefaults.Web,
    WriteIndented = true,
    UseStringEnumConverter = true)]
[JsonSerializable(typeof(ScheduledRunReport))]
internal sealed partial class ScheduledRunReportJsonContext : JsonSerializerContext;
