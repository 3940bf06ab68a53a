/*
 * Describes two run-report contract types to System.Text.Json so they can be read and written
 * without reflection-based discovery. For RunStepResult it supplies property descriptors,
 * constructor-parameter descriptors and a direct serialize routine; for RunTotals it builds and
 * caches the object type info. All setters throw, so deserialization fills objects through a
 * parameter list whose positions match the indexes the creator reads from its argument array.
 * Nested values go either to other serialize handlers on this context or to its type-info
 * properties such as RequestMethod and NullableGuid.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using SylaZa.Contracts.Runs;

namespace SylaZa.Infrastructure.Runs;

internal sealed partial class ScheduledRunReportJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    /// <summary>
    /// Builds the per-property metadata for RunStepResult. The array order (Iteration, RequestId,
    /// Name, Method, Outcome, Answer, Duration, HistoryEntry, Data) matches the Position values in
    /// RunStepResultCtorParamInit, so the two lists stay in step. Options is passed into every
    /// CreatePropertyInfo call so that each property resolves its converter against the same
    /// serializer settings.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] RunStepResultPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        // The size of nine must equal the number of info blocks below. Adding a property to
        // RunStepResult means growing this array, adding a descriptor, and adding a matching
        // constructor parameter entry.
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[9];

        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::SylaZa.Contracts.Runs.RunStepResult),
            Converter = null,
            Getter = static obj => ((global::SylaZa.Contracts.Runs.RunStepResult)obj).Iteration,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException($"Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Iteration",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Runs.RunStepResult).GetProperty("Iteration", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
        };
        // CreatePropertyInfo binds these values to the given options. Any converter for int
        // registered in options applies here, because Converter is null.
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info0);
        // A JSON object that lacks "Iteration" fails deserialization rather than leaving the value
        // at 0. The same rule applies to properties 1 through 6.
        properties[0].IsRequired = true;

        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Guid>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::SylaZa.Contracts.Runs.RunStepResult),
            Converter = null,
            Getter = static obj => ((global::SylaZa.Contracts.Runs.RunStepResult)obj).RequestId,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException($"Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "RequestId",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Runs.RunStepResult).GetProperty("RequestId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Guid), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Guid>(options, info1);
        properties[1].IsRequired = true;

        var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::SylaZa.Contracts.Runs.RunStepResult),
            Converter = null,
            Getter = static obj => ((global::SylaZa.Contracts.Runs.RunStepResult)obj).Name,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException($"Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Name",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Runs.RunStepResult).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info2);
        properties[2].IsRequired = true;
        // Marking both directions non-nullable lets the serializer reject a null Name on read or
        // write when the options enforce nullable annotations. Without that option, these flags
        // have no effect. Method, Answer and Data carry the same flags.
        properties[2].IsGetNullable = false;
        properties[2].IsSetNullable = false;

        var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::SylaZa.Contracts.Requests.RequestMethod>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::SylaZa.Contracts.Runs.RunStepResult),
            Converter = null,
            Getter = static obj => ((global::SylaZa.Contracts.Runs.RunStepResult)obj).Method,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException($"Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Method",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Runs.RunStepResult).GetProperty("Method", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::SylaZa.Contracts.Requests.RequestMethod), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::SylaZa.Contracts.Requests.RequestMethod>(options, info3);
        properties[3].IsRequired = true;
        properties[3].IsGetNullable = false;
        properties[3].IsSetNullable = false;

        var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::SylaZa.Contracts.Runs.RunStepOutcome>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::SylaZa.Contracts.Runs.RunStepResult),
            Converter = null,
            Getter = static obj => ((global::SylaZa.Contracts.Runs.RunStepResult)obj).Outcome,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException($"Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Outcome",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Runs.RunStepResult).GetProperty("Outcome", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::SylaZa.Contracts.Runs.RunStepOutcome), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::SylaZa.Contracts.Runs.RunStepOutcome>(options, info4);
        properties[4].IsRequired = true;

        var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::SylaZa.Contracts.Sending.SendAnswer>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::SylaZa.Contracts.Runs.RunStepResult),
            Converter = null,
            Getter = static obj => ((global::SylaZa.Contracts.Runs.RunStepResult)obj).Answer,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException($"Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Answer",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Runs.RunStepResult).GetProperty("Answer", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::SylaZa.Contracts.Sending.SendAnswer), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::SylaZa.Contracts.Sending.SendAnswer>(options, info5);
        properties[5].IsRequired = true;
        properties[5].IsGetNullable = false;
        properties[5].IsSetNullable = false;

        var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.TimeSpan>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::SylaZa.Contracts.Runs.RunStepResult),
            Converter = null,
            Getter = static obj => ((global::SylaZa.Contracts.Runs.RunStepResult)obj).Duration,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException($"Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Duration",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Runs.RunStepResult).GetProperty("Duration", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.TimeSpan), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.TimeSpan>(options, info6);
        properties[6].IsRequired = true;

        var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Guid?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::SylaZa.Contracts.Runs.RunStepResult),
            Converter = null,
            Getter = static obj => ((global::SylaZa.Contracts.Runs.RunStepResult)obj).HistoryEntry,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException($"Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "HistoryEntry",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Runs.RunStepResult).GetProperty("HistoryEntry", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Guid?), global::System.Array.Empty<global::System.Type>(), null),
        };
        // HistoryEntry is the one property with neither IsRequired nor nullability flags. A
        // missing or null "HistoryEntry" is accepted and leaves the Guid? empty.
        properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Guid?>(options, info7);

        var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::System.Collections.Generic.KeyValuePair<string, string>>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::SylaZa.Contracts.Runs.RunStepResult),
            Converter = null,
            Getter = static obj => ((global::SylaZa.Contracts.Runs.RunStepResult)obj).Data,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException($"Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Data",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Runs.RunStepResult).GetProperty("Data", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.IReadOnlyList<global::System.Collections.Generic.KeyValuePair<string, string>>), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Data is not required, so an absent "Data" key deserializes without error. Its
        // non-nullable flags still apply whenever the key is present.
        properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::System.Collections.Generic.KeyValuePair<string, string>>>(options, info8);
        properties[8].IsGetNullable = false;
        properties[8].IsSetNullable = false;

        return properties;
    }
    /// <summary>
    /// Fast-path writer for RunStepResult. It emits the nine properties in a fixed order straight
    /// to the Utf8JsonWriter, without going through the property metadata above. A null instance
    /// becomes JSON null instead of an empty object.
    /// </summary>
    private void RunStepResultSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::SylaZa.Contracts.Runs.RunStepResult? value)
    {
        // Handles a null top-level or nested RunStepResult. The early return keeps the writer from
        // opening an object it would never close.
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }
        writer.WriteStartObject();
        // The PropName_ fields supply the JSON key names. The output keys therefore come from
        // those fields rather than from the PropertyName strings in the metadata.
        writer.WriteNumber(PropName_iteration, value.Iteration);
        // WriteString on a Guid writes the standard hyphenated 36-character form, for example
        // "00000000-0000-0000-0000-000000000000".
        writer.WriteString(PropName_requestId, value.RequestId);
        writer.WriteString(PropName_name, value.Name);
        // Each WritePropertyName must come before the nested Serialize call, because that call
        // writes only a value. Swapping the order would leave an unnamed value inside the object
        // and make the writer throw.
        writer.WritePropertyName(PropName_method);
        global::System.Text.Json.JsonSerializer.Serialize(writer, value.Method, RequestMethod);
        writer.WritePropertyName(PropName_outcome);
        global::System.Text.Json.JsonSerializer.Serialize(writer, value.Outcome, RunStepOutcome);
        writer.WritePropertyName(PropName_answer);
        // Answer is written by this context's own SendAnswer handler rather than by
        // JsonSerializer. A null Answer therefore goes through that handler's own null check.
        this.SendAnswerSerializeHandler(writer, value.Answer);
        writer.WritePropertyName(PropName_duration);
        global::System.Text.Json.JsonSerializer.Serialize(writer, value.Duration, TimeSpan);
        writer.WritePropertyName(PropName_historyEntry);
        // HistoryEntry is always written, even when empty, so a step without history entry
        // produces "historyEntry": null rather than omitting the key (assuming that
        // PropName_historyEntry holds that name).
        global::System.Text.Json.JsonSerializer.Serialize(writer, value.HistoryEntry, NullableGuid);
        writer.WritePropertyName(PropName_data);
        // Data is written by the context's list handler, which emits the key/value pairs. A null
        // list relies on that handler's own null handling.
        this.IReadOnlyListKeyValuePairStringStringSerializeHandler(writer, value.Data);
        writer.WriteEndObject();
    }
    /// <summary>
    /// Describes the creator's inputs for RunStepResult. Position is the index into the args array
    /// handed to the object creator, so each position must match the cast order in that lambda.
    /// IsMemberInitializer means each value is applied as an init property in an object
    /// initializer, not passed to a real constructor parameter. Only HistoryEntry, at position 7,
    /// is marked nullable.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] RunStepResultCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
{
    new()
    {
        // Name must match the JSON property (case handling follows options). Otherwise the
        // serializer cannot route the incoming value to this slot.
        Name = "Iteration",
        ParameterType = typeof(int),
        Position = 0,
        IsNullable = false,
        IsMemberInitializer = true,
    },
    new()
    {
        Name = "RequestId",
        ParameterType = typeof(global::System.Guid),
        Position = 1,
        IsNullable = false,
        IsMemberInitializer = true,
    },
    new()
    {
        Name = "Name",
        ParameterType = typeof(global::System.String),
        Position = 2,
        IsNullable = false,
        IsMemberInitializer = true,
    },
    new()
    {
        Name = "Method",
        ParameterType = typeof(global::SylaZa.Contracts.Requests.RequestMethod),
        Position = 3,
        IsNullable = false,
        IsMemberInitializer = true,
    },
    new()
    {
        Name = "Outcome",
        ParameterType = typeof(global::SylaZa.Contracts.Runs.RunStepOutcome),
        Position = 4,
        IsNullable = false,
        IsMemberInitializer = true,
    },
    new()
    {
        Name = "Answer",
        ParameterType = typeof(global::SylaZa.Contracts.Sending.SendAnswer),
        Position = 5,
        IsNullable = false,
        IsMemberInitializer = true,
    },
    new()
    {
        Name = "Duration",
        ParameterType = typeof(global::System.TimeSpan),
        Position = 6,
        IsNullable = false,
        IsMemberInitializer = true,
    },
    new()
    {
        Name = "HistoryEntry",
        ParameterType = typeof(global::System.Guid?),
        Position = 7,
        IsNullable = true,
        IsMemberInitializer = true,
    },
    new()
    {
        Name = "Data",
        ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::System.Collections.Generic.KeyValuePair<string, string>>),
        Position = 8,
        IsNullable = false,
        IsMemberInitializer = true,
    }
};
    /// <summary>
    /// Cached type info for RunTotals, for use with JsonSerializer overloads that take a
    /// JsonTypeInfo.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Runs.RunTotals> RunTotals
    {
        // The first access asks Options to resolve the type, which ends up in Create_RunTotals,
        // and stores the result in _RunTotals. Later reads return the cached instance without
        // another lookup.
        get => _RunTotals ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Runs.RunTotals>)Options.GetTypeInfo(typeof(global::SylaZa.Contracts.Runs.RunTotals));
    }
    /// <summary>
    /// Produces RunTotals metadata for the given options. Both branches end by stamping this
    /// context as the originating resolver.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Runs.RunTotals> Create_RunTotals(global::System.Text.Json.JsonSerializerOptions options)
    {
        // When options already carry a custom converter for RunTotals, the helper returns type
        // info built around that converter. The object description below is skipped entirely in
        // that case.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::SylaZa.Contracts.Runs.RunTotals>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Runs.RunTotals> jsonTypeInfo))
        {
            // ObjectCreator is null, so the type has no parameterless creation path. Every
            // instance comes from ObjectWithParameterizedConstructorCreator, which unboxes args[0]
            // through args[7] in the order Steps, Iterations, Requests, Passed, Failed, Errors,
            // TotalTime, AverageTime. An args array whose order differs from
            // RunTotalsCtorParamInit would throw InvalidCastException, or silently swap counts
            // such as Passed and Failed. The property initializer captures options so that it can
            // call RunTotalsPropInit lazily.
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::SylaZa.Contracts.Runs.RunTotals> objectInfo = new()
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::SylaZa.Contracts.Runs.RunTotals { Steps = (int)args[0], Iterations = (int)args[1], Requests = (int)args[2], Passed = (int)args[3], Failed = (int)args[4], Errors = (int)args[5], TotalTime = (global::System.TimeSpan)args[6], AverageTime = (global::System.TimeSpan)args[7] },
                PropertyMetadataInitializer = _ => RunTotalsPropInit(options),
                ConstructorParameterMetadataInitializer = RunTotalsCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Runs.RunTotals).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                SerializeHandler = RunTotalsSerializeHandler
            };
            // Combines the creator, property and parameter initializers with the fast
            // SerializeHandler into one JsonTypeInfo tied to options.
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::SylaZa.Contracts.Runs.RunTotals>(options, objectInfo);
            // Null means no type-level number-handling override. Numeric members of RunTotals
            // follow whatever number handling options specify.
            jsonTypeInfo.NumberHandling = null;
        }
        // Records this context as the source of the type info in both branches. Resolver chains
        // and later lookups can therefore see where the metadata came from.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
