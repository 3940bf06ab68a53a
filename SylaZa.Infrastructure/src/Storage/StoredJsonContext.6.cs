using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using SylaZa.Infrastructure.Cookies;
using SylaZa.Infrastructure.Collections;
using SylaZa.Domain.Collections;
using SylaZa.Infrastructure.Environments;
using SylaZa.Infrastructure.GraphQl;
using SylaZa.Infrastructure.History;
using SylaZa.Infrastructure.Responses;
using SylaZa.Infrastructure.Runs;

namespace SylaZa.Infrastructure.Storage;

[JsonSourceGenerationOptions(JsonSerializerDefaults.Web, WriteIndented = true)]
[JsonSerializable(typeof(CollectionDetails))]
[JsonSerializable(typeof(CollectionRecord[]))]
[JsonSerializable(typeof(ContentRecord))]
[JsonSerializable(typeof(GlobalsRecord))]
[JsonSerializable(typeof(GraphQlSchemaRecord))]
[JsonSerializable(typeof(CookieJarRecord))]
[JsonSerializable(typeof(ResponseRecord))]
[JsonSerializable(typeof(SentRequestRecord))]
[JsonSerializable(typeof(RunSchedulesRecord))]
internal sealed partial class StoredJsonContext : JsonSerializerContext;
