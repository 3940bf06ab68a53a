using System.Text.Json;
using System.Text.Json.Serialization;
using SylaZa.Contracts.Runs;

namespace SylaZa.Infrastructure.Runs;

/// <summary>JSON-Source-Generation-Kontext für den Bericht eines geplanten Laufs.</summary>
[JsonSourceGenerationOptions(JsonSerializerDefaults.Web, WriteIndented = true, UseStringEnumConverter = true)]
[JsonSerializable(typeof(ScheduledRunReport))]
internal sealed partial class ScheduledRunReportJsonContext : JsonSerializerContext;
