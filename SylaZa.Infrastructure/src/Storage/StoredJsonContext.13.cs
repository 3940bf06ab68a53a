using System.Text.Json;
using System.Text.Json.Serialization;
using SylaZa.Infrastructure.Collections;
using SylaZa.Infrastructure.Cookies;
using SylaZa.Infrastructure.Environments;
using SylaZa.Infrastructure.GraphQl;
using SylaZa.Infrastructure.History;
using SylaZa.Infrastructure.Responses;
using SylaZa.Infrastructure.Runs;
using SylaZa.Domain.Collections;

namespace SylaZa.Infrastructure.Storage;

/// <summary>
/// Unified source-generated serializer context for every file-backed JSON store
/// (collections, environments, cookie jar, sent history, responses, run schedules,
/// GraphQL schema caches). One context serves all of them, using <c>Web</c> defaults
/// with indented output.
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
internal sealed partial class StoredJsonContext : JsonSerializerContext;
