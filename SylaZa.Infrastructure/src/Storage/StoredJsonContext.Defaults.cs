using System.Text.Json;
using System.Text.Json.Serialization;

using SylaZa.Infrastructure.Cookies;
using SylaZa.Infrastructure.GraphQl;
using SylaZa.Infrastructure.History;
using SylaZa.Infrastructure.Responses;
using SylaZa.Infrastructure.Runs;
using SylaZa.Infrastructure.Collections;
using SylaZa.Infrastructure.Environments;
using SylaZa.Domain.Collections;

namespace SylaZa.Infrastructure.Storage;

/// <summary>
/// Source-generated JSON metadata for the records kept in storage,
/// written indented with web defaults.
/// </summary>
[JsonSerializable(typeof(CollectionRecord[]))]
[JsonSerializable(typeof(ContentRecord))]
[JsonSerializable(typeof(CollectionDetails))]
[JsonSerializable(typeof(GlobalsRecord))]
[JsonSerializable(typeof(GraphQlSchemaRecord))]
[JsonSerializable(typeof(CookieJarRecord))]
[JsonSerializable(typeof(ResponseRecord))]
[JsonSerializable(typeof(SentRequestRecord))]
[JsonSerializable(typeof(RunSchedulesRecord))]
[JsonSourceGenerationOptions(JsonSerializerDefaults.Web, WriteIndented = true)]
internal sealed partial class StoredJsonContext : JsonSerializerContext;
