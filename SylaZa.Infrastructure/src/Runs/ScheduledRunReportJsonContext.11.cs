namespace SylaZa.Infrastructure.Runs
{
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(global::System.Text.Json.JsonSerializerDefaults.Web, WriteIndented = true, UseStringEnumConverter = true)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::SylaZa.Contracts.Runs.ScheduledRunReport))]
    internal sealed partial class ScheduledRunReportJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
