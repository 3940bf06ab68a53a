using System.Text.Json;
using System.Text.Json.Serialization;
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
/// The source-generated <see cref="JsonSerializerContext"/>
/// for sylaza's human-readable on-disk JSON, written indented with
/// the <see cref="JsonSerializerOptions.Web"/> defaults: collection records, the environment globals, the
/// cookie jar, the GraphQL schema cache, saved responses, the run schedules, and the recorded send history.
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
