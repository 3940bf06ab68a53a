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
/// The JSON source-generation context for every type the storage layer serializes.
/// Source generation emits the (de)serialization code at compile time, so
/// body handling holds up under Native AOT where <c>JsonSerializerOptions.Default</c>'s
/// runtime-reflection path warns and may break.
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
