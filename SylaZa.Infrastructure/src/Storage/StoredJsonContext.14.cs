using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using SylaZa.Application.Settings;
using SylaZa.Domain.Collections;
using SylaZa.Infrastructure.Collections;
using SylaZa.Infrastructure.Cookies;
using SylaZa.Infrastructure.Environments;
using SylaZa.Infrastructure.GraphQl;
using SylaZa.Infrastructure.History;
using SylaZa.Infrastructure.Responses;
using SylaZa.Infrastructure.Runs;

namespace SylaZa.Infrastructure.Storage;

/// <summary>
/// The <see cref="JsonSerializerContext"/> for Renromex's on-disk stored types — collection files,
/// globals, GraphQL schemas, cookies, responses, sent-request history and run schedules.
/// Serialization code is generated at compile time, so anything serialized to disk must be declared here.
/// </summary>
[JsonSourceGenerationOptions(JsonSerializerDefaults.Web, WriteIndented = true)]
[JsonSerializable(typeof(CollectionRecord[]))]
[JsonSerializable(typeof(ContentRecord))]
[JsonSerializable(typeof(CollectionDetails))]
[JsonSerializable(typeof(GlobalsRecord))]
[JsonSerializable(typeof(GraphQlSchemaRecord))]
[JsonSerializable(typeof(CookieJarRecord))]
[JsonSerializable(typeof(ResponseRecord))]
[JsonSerializable(typeof(SentRequestRecord))]
[JsonSerializable(typeof(RunSchedulesRecord))]
internal sealed partial class StoredJsonContext : JsonSerializerContext
{
}
