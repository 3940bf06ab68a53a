/*
 * Supplies System.Text.Json metadata for two record types: a table describing the two nullable
 * string values Template and Data, and the type info for RunScheduleRecord. The RunScheduleRecord
 * property caches whatever Options.GetTypeInfo returns for that type. Create_RunScheduleRecord
 * builds that info from object metadata unless a converter registered at runtime already covers
 * the type. In both cases it marks this context as the resolver the info came from.
 */
#pragma warning disable

namespace SylaZa.Infrastructure.Storage
{
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Collections.Concurrent;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Reflection;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    /// <summary>
    /// <para>
    /// Source generated implementation of <see cref="JsonSerializerContext"/> for <see cref="global::SylaZa.Infrastructure.Storage.StoredJsonContext"/>.
    /// </para>
    /// <para>
    /// This type is intended for use in the context of
    /// <see href="https://learn.microsoft.com/dotnet/standard/serialization/system-text-json/source-generation?pivots=dotnet-8-0">System.Text.Json source generation</see>.
    /// </para>
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("System.Text.Json.SourceGeneration", "10.0.15.3008")]
    [JsonSourceGenerationOptions(JsonSerializerDefaults.Web, WriteIndented = true)]
    [JsonSerializable(typeof(global::SylaZa.Infrastructure.Collections.CollectionRecord[]))]
    [JsonSerializable(typeof(global::SylaZa.Infrastructure.Collections.ContentRecord))]
    [JsonSerializable(typeof(global::SylaZa.Domain.Collections.CollectionDetails))]
    [JsonSerializable(typeof(global::SylaZa.Infrastructure.Environments.GlobalsRecord))]
    [JsonSerializable(typeof(global::SylaZa.Infrastructure.GraphQl.GraphQlSchemaRecord))]
    [JsonSerializable(typeof(global::SylaZa.Infrastructure.Cookies.CookieJarRecord))]
    [JsonSerializable(typeof(global::SylaZa.Infrastructure.Responses.ResponseRecord))]
    [JsonSerializable(typeof(global::SylaZa.Infrastructure.History.SentRequestRecord))]
    [JsonSerializable(typeof(global::SylaZa.Infrastructure.Runs.RunSchedulesRecord))]
    internal sealed partial class StoredJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Position is the index into the argument array that a parameterized creator receives, so
        /// Template arrives as args[0] and Data as args[1]. IsMemberInitializer marks both values
        /// as assigned through object-initializer members rather than through real constructor
        /// parameters.
        /// </summary>
        private static JsonParameterInfoValues[] VisualizationRecordCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                // Under the Web defaults set on the class, names are written in camelCase and read
                // case-insensitively, so a stored "template" key binds to this entry.
                Name = "Template",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = true,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "Data",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = true,
                IsMemberInitializer = true
            }
        };

        /// <summary>
        /// The ??= stores the first non-null result in _RunScheduleRecord and reuses it on later
        /// reads. The cast requires Options to hand back the generic JsonTypeInfo for exactly this
        /// record type.
        /// </summary>
        public JsonTypeInfo<global::SylaZa.Infrastructure.Runs.RunScheduleRecord> RunScheduleRecord => _RunScheduleRecord ??= (JsonTypeInfo<global::SylaZa.Infrastructure.Runs.RunScheduleRecord>)Options.GetTypeInfo(typeof(global::SylaZa.Infrastructure.Runs.RunScheduleRecord));

        private JsonTypeInfo<global::SylaZa.Infrastructure.Runs.RunScheduleRecord> Create_RunScheduleRecord(JsonSerializerOptions options)
        {
            // When options hold a runtime converter for RunScheduleRecord, the type info is built
            // around that converter and the object metadata below is skipped entirely.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::SylaZa.Infrastructure.Runs.RunScheduleRecord>(options, out JsonTypeInfo<global::SylaZa.Infrastructure.Runs.RunScheduleRecord> jsonTypeInfo))
            {
                // With ObjectCreator null, reading first gathers all fifteen values into an array
                // and then builds the record with one initializer. Each slot's cast must agree
                // with the position declared in RunScheduleRecordCtorParamInit: for example,
                // args[7] is unboxed as bool and args[12] as long.
                JsonObjectInfoValues<global::SylaZa.Infrastructure.Runs.RunScheduleRecord> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::SylaZa.Infrastructure.Runs.RunScheduleRecord { Id = (string)args[0], CollectionId = (string)args[1], FolderId = (string)args[2], Name = (string)args[3], EnvironmentId = (string)args[4], Interval = (string)args[5], DailyAt = (string)args[6], Enabled = (bool)args[7], Since = (global::System.DateTimeOffset)args[8], Unchecked = (string[])args[9], Iterations = (int)args[10], DataFile = (string)args[11], DelayMilliseconds = (long)args[12], StopOnFirstFailure = (bool)args[13], Runs = (global::SylaZa.Infrastructure.Runs.ScheduledRunRecord[])args[14] },
                    PropertyMetadataInitializer = _ => RunScheduleRecordPropInit(options),
                    ConstructorParameterMetadataInitializer = RunScheduleRecordCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::SylaZa.Infrastructure.Runs.RunScheduleRecord).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = RunScheduleRecordSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // A null value sets no per-type number rule, so number handling falls back to what
                // the options specify.
                jsonTypeInfo.NumberHandling = null;
            }

            // This assignment sits outside the if, so type info from the converter branch also
            // names this context as its origin.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
