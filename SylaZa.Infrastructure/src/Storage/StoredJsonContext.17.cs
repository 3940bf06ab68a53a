using System.Text.Json;
using System.Text.Json.Serialization;

namespace SylaZa.Infrastructure.Storage;

/// <summary>
/// Source-generated serializer context for the records the app stores as JSON.
/// </summary>
[JsonSourceGenerationOptions(JsonSerializerDefaults.Web, WriteIndented = true)]
[JsonSerializable(typeof(Domain.Collections.CollectionDetails))]
[JsonSerializable(typeof(Infrastructure.Collections.CollectionRecord[]))]
[JsonSerializable(typeof(Infrastructure.Environments.GlobalsRecord))]
[JsonSerializable(typeof(Infrastructure.GraphQl.GraphQlSchemaRecord))]
[JsonSerializable(typeof(Infrastructure.Cookies.CookieJarRecord))]
[JsonSerializable(typeof(Infrastructure.Responses.ResponseRecord))]
[JsonSerializable(typeof(Infrastructure.Collections.ContentRecord))]
[JsonSerializable(typeof(Infrastructure.History.SentRequestRecord))]
[JsonSerializable(typeof(Infrastructure.Runs.RunSchedulesRecord))]
internal sealed partial class StoredJsonContext : JsonSerializerContext;
