#pragma warning disable CS8669

namespace SylaZa.Infrastructure.Storage;

using SylaZa.Domain.Cookies;
using SylaZa.Infrastructure.Collections;
using SylaZa.Infrastructure.Cookies;
using SylaZa.Infrastructure.Environments;
using SylaZa.Infrastructure.GraphQl;
using SylaZa.Infrastructure.History;
using SylaZa.Infrastructure.Responses;
using SylaZa.Infrastructure.Runs;
using System.Text.Json;
using System.Text.Json.Serialization;

[JsonSourceGenerationOptions(
	JsonSerializerDefaults.Web,
	WriteIndented = true)]
[JsonSerializable(typeof(CollectionRecord[]))]
[JsonSerializable(typeof(ContentRecord))]
[JsonSerializable(typeof(SylaZa.Domain.Collections.CollectionDetails))]
[JsonSerializable(typeof(GlobalsRecord))]
[JsonSerializable(typeof(GraphQlSchemaRecord))]
[JsonSerializable(typeof(CookieJarRecord))]
[JsonSerializable(typeof(ResponseRecord))]
[JsonSerializable(typeof(SentRequestRecord))]
[JsonSerializable(typeof(RunSchedulesRecord))]
internal sealed partial class StoredJsonContext : JsonSerializerContext;
