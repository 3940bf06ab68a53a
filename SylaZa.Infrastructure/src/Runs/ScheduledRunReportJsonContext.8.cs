namespace SylaZa.Infrastructure.Runs;

using System.Text.Json;
using System.Text.Json.Serialization;

using SylaZa.Contracts.Runs;

[JsonSourceGenerationOptions(JsonSerializerDefaults.Web, WriteIndented = true, UseStringEnumConverter = true)]
[JsonSerializable(typeof(ScheduledRunReport))]
internal sealed partial class ScheduledRunReportJsonContext : JsonSerializerContext;
