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
/// AOT-safe source-generated JSON context for the source-owned stored records and the
/// compiled domain types they embed. <see cref="JsonSerializerDefaults.Web"/> supplies the
/// camelCase property-name policy the store uses on disk.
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
