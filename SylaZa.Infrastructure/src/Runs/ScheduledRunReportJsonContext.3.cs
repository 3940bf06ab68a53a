using System.Text.Json.Serialization;

using SylaZa.Contracts.Extraction;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Runs;

namespace SylaZa.Infrastructure.Runs;

// Serializes the scheduled run report as indented JSON with enums as strings.
[JsonSourceGenerationOptions(
    JsonSerializerDefaults.Web,
    WriteIndented = true,
    UseStringEnumConverter = true)]
[JsonSerializable(typeof(ScheduledRunReport))]
internal sealed partial class ScheduledRunReportJsonContext : JsonSerializerContext;
