using System.Text.Json.Serialization;
using SylaZa.Infrastructure.Cookies;
using SylaZa.Infrastructure.Responses;
using SylaZa.Infrastructure.History;
using SylaZa.Infrastructure.Runs;
using SylaZa.Domain.Collections;
using Wire = SylaZa.Infrastructure.Collections;
using Environments = SylaZa.Infrastructure.Environments;
using SylaZa.Infrastructure.GraphQl;

namespace SylaZa.Infrastructure.Storage;

[JsonSourceGenerationOptions(
    JsonSerializerDefaults.Web,
    WriteIndented = true)]
[JsonSerializable(typeof(Wire.CollectionRecord[]))]
[JsonSerializable(typeof(Wire.ContentRecord))]
[JsonSerializable(typeof(CollectionDetails))]
[JsonSerializable(typeof(Environments.GlobalsRecord))]
[JsonSerializable(typeof(GraphQlSchemaRecord))]
// Cookie jar.
[JsonSerializable(typeof(CookieJarRecord))]
// Response store.
[JsonSerializable(typeof(ResponseRecord))]
// History.
[JsonSerializable(typeof(SentRequestRecord))]
// Runner history and schedules.
[JsonSerializable(typeof(RunSchedulesRecord))]
internal sealed partial class StoredJsonContext : JsonSerializerContext
{
}
