using System.Text.Json;
using System.Text.Json.Serialization;

namespace SylaZa.Infrastructure.Runs;

[JsonSerializable(typeof(Contracts.Runs.ScheduledRunReport))]
[JsonSourceGenerationOptions(JsonSerializerDefaults.Web, WriteIndented = true, UseStringEnumConverter = true)]
internal sealed partial class ScheduledRunReportJsonContext : JsonSerializerContext;
