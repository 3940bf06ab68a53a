/*
 * Describes to System.Text.Json how to read and write AssertionResultRecord, arrays of it, and
 * KeptExtractionRecord, as one partial piece of the StoredJsonContext resolver. For each record
 * there is a property table (getters plus setters that throw), a constructor-parameter table used
 * when reading, and a hand-written writer that emits the object directly without going through the
 * property table. The public JsonTypeInfo properties cache what Options.GetTypeInfo resolves, and
 * the Create_ methods build that metadata and stamp this context as its origin. The array writer
 * calls the single-record writer, which calls the writers for nested records and arrays.
 */
namespace SylaZa.Infrastructure.Storage;

internal sealed partial class StoredJsonContext : System.Text.Json.Serialization.JsonSerializerContext, System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    /// <summary>
    /// Builds the six property descriptors for AssertionResultRecord, in the same order as the
    /// constructor parameter positions 0 to 5 in AssertionResultRecordCtorParamInit. Each
    /// descriptor reads its value through a static getter that casts the boxed object to the record
    /// type. The setters throw because the properties are init-only; reading JSON sets them through
    /// the parameterized creator instead.
    /// </summary>
    private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AssertionResultRecordPropInit(System.Text.Json.JsonSerializerOptions options)
    {
        // The length must equal the number of descriptors filled below; an unset slot would leave
        // a null entry in the returned table.
        var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[6];

        // Assertion is a nested record, so its converter comes from the options at runtime
        // (Converter = null) rather than being fixed here.
        var info0Values = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<SylaZa.Infrastructure.Collections.AssertionRecord>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(SylaZa.Infrastructure.Responses.AssertionResultRecord),
            Converter = null,
            Getter = static obj => ((SylaZa.Infrastructure.Responses.AssertionResultRecord)obj).Assertion,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Assertion",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(SylaZa.Infrastructure.Responses.AssertionResultRecord).GetProperty("Assertion", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(SylaZa.Infrastructure.Collections.AssertionRecord), global::System.Array.Empty<global::System.Type>(), null),
        };

        properties[0] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0Values);

        // Passed is a non-nullable bool, so it is always written as true or false and never as
        // null.
        var info1Values = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(SylaZa.Infrastructure.Responses.AssertionResultRecord),
            Converter = null,
            Getter = static obj => ((SylaZa.Infrastructure.Responses.AssertionResultRecord)obj).Passed,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Passed",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(SylaZa.Infrastructure.Responses.AssertionResultRecord).GetProperty("Passed", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
        };

        properties[1] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1Values);

        var info2Values = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(SylaZa.Infrastructure.Responses.AssertionResultRecord),
            Converter = null,
            Getter = static obj => ((SylaZa.Infrastructure.Responses.AssertionResultRecord)obj).Actual,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Actual",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(SylaZa.Infrastructure.Responses.AssertionResultRecord).GetProperty("Actual", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
        };

        properties[2] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2Values);

        var info3Values = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(SylaZa.Infrastructure.Responses.AssertionResultRecord),
            Converter = null,
            Getter = static obj => ((SylaZa.Infrastructure.Responses.AssertionResultRecord)obj).Failure,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Failure",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(SylaZa.Infrastructure.Responses.AssertionResultRecord).GetProperty("Failure", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
        };

        properties[3] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3Values);

        var info4Values = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(SylaZa.Infrastructure.Responses.AssertionResultRecord),
            Converter = null,
            Getter = static obj => ((SylaZa.Infrastructure.Responses.AssertionResultRecord)obj).Message,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Message",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(SylaZa.Infrastructure.Responses.AssertionResultRecord).GetProperty("Message", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
        };

        properties[4] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4Values);

        // The descriptor's type keeps the nullable annotation, while the reflection lookup below
        // uses plain SchemaErrorRecord[], because a nullable reference annotation is not a
        // separate runtime type.
        var info5Values = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<SylaZa.Infrastructure.Responses.SchemaErrorRecord[]?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(SylaZa.Infrastructure.Responses.AssertionResultRecord),
            Converter = null,
            Getter = static obj => ((SylaZa.Infrastructure.Responses.AssertionResultRecord)obj).SchemaErrors,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "SchemaErrors",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(SylaZa.Infrastructure.Responses.AssertionResultRecord).GetProperty("SchemaErrors", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(SylaZa.Infrastructure.Responses.SchemaErrorRecord[]), global::System.Array.Empty<global::System.Type>(), null),
        };

        properties[5] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5Values);

        return properties;
    }

    /// <summary>
    /// Writes one record straight to the writer in a fixed order: Assertion, Passed, Actual,
    /// Failure, Message, SchemaErrors. A null record becomes the JSON literal null and writes no
    /// object at all.
    /// </summary>
    private void AssertionResultRecordSerializeHandler(System.Text.Json.Utf8JsonWriter writer, SylaZa.Infrastructure.Responses.AssertionResultRecord? value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        // All six properties are written every time; none are left out when they are null or
        // default.
        writer.WriteStartObject();
        // The property name is written first, then the nested writer writes the value, so a null
        // Assertion appears as its name followed by null.
        writer.WritePropertyName(PropName_assertion);
        AssertionRecordSerializeHandler(writer, value.Assertion);
        writer.WriteBoolean(PropName_passed, value.Passed);
        // Utf8JsonWriter.WriteString writes JSON null when given a null string. For example,
        // Passed true with Actual "200" and Failure null gives a true value, a "200" string, and a
        // null for the failure field.
        writer.WriteString(PropName_actual, value.Actual);
        writer.WriteString(PropName_failure, value.Failure);
        writer.WriteString(PropName_message, value.Message);
        // As with Assertion, the name is written first and the array writer then writes either an
        // array or null.
        writer.WritePropertyName(PropName_schemaErrors);
        SchemaErrorRecordArraySerializeHandler(writer, value.SchemaErrors);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Lists the members that are set when a record is read back. IsMemberInitializer marks them as
    /// init-only properties set through an object initializer rather than true constructor
    /// arguments. Each Name must match a PropertyName in the property table so each value pairs
    /// with its property, and Position is the index into the args array the creator receives.
    /// </summary>
    private static System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] AssertionResultRecordCtorParamInit() => new System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
    {
        new()
        {
            // Passed is the only entry with IsNullable false, because a bool cannot hold null;
            // every reference-typed entry allows null.
            Name = "Assertion",
            ParameterType = typeof(SylaZa.Infrastructure.Collections.AssertionRecord),
            Position = 0,
            IsNullable = true,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "Passed",
            ParameterType = typeof(bool),
            Position = 1,
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "Actual",
            ParameterType = typeof(string),
            Position = 2,
            IsNullable = true,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "Failure",
            ParameterType = typeof(string),
            Position = 3,
            IsNullable = true,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "Message",
            ParameterType = typeof(string),
            Position = 4,
            IsNullable = true,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "SchemaErrors",
            ParameterType = typeof(SylaZa.Infrastructure.Responses.SchemaErrorRecord[]),
            Position = 5,
            IsNullable = true,
            IsMemberInitializer = true,
        },
    };

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public System.Text.Json.Serialization.Metadata.JsonTypeInfo<SylaZa.Infrastructure.Responses.AssertionResultRecord[]> AssertionResultRecordArray
    {
        // The ??= caches the resolved metadata in the backing field on first access, so later
        // reads skip Options.GetTypeInfo. The cast is valid because the type passed in is exactly
        // AssertionResultRecord[].
        get => _AssertionResultRecordArray ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<SylaZa.Infrastructure.Responses.AssertionResultRecord[]>)Options.GetTypeInfo(typeof(SylaZa.Infrastructure.Responses.AssertionResultRecord[]));
    }

    /// <summary>
    /// Builds the metadata for AssertionResultRecord[] unless
    /// TryGetTypeInfoForRuntimeCustomConverter has already produced metadata from a converter
    /// registered at runtime. In both cases the result is tagged with this context before it is
    /// returned.
    /// </summary>
    private System.Text.Json.Serialization.Metadata.JsonTypeInfo<SylaZa.Infrastructure.Responses.AssertionResultRecord[]> Create_AssertionResultRecordArray(System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<SylaZa.Infrastructure.Responses.AssertionResultRecord[]>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<SylaZa.Infrastructure.Responses.AssertionResultRecord[]> jsonTypeInfo))
        {
            // Arrays need no parameterless creator (ObjectCreator = null); the library builds them
            // through CreateArrayInfo. Writing goes through the fast handler below.
            var collectionInfo = new System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<SylaZa.Infrastructure.Responses.AssertionResultRecord[]>
            {
                ObjectCreator = null,
                SerializeHandler = AssertionResultRecordArraySerializeHandler
            };

            jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo<SylaZa.Infrastructure.Responses.AssertionResultRecord>(options, collectionInfo);
            // Default number handling means numbers inside the array are read and written as plain
            // JSON numbers, not as strings.
            jsonTypeInfo.NumberHandling = default;
        }

        // This runs on both branches, so metadata that came from a runtime converter is also
        // marked as coming from this context.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// A null array is written as null. Otherwise the elements are written between brackets in
    /// index order, and an empty array becomes [].
    /// </summary>
    private void AssertionResultRecordArraySerializeHandler(System.Text.Json.Utf8JsonWriter writer, SylaZa.Infrastructure.Responses.AssertionResultRecord[]? value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartArray();

        for (int i = 0; i < value.Length; i++)
        {
            // Each element goes through the single-record writer, so a null element is written as
            // null inside the array. For example, one record followed by a null element gives
            // [{...},null].
            AssertionResultRecordSerializeHandler(writer, value[i]);
        }

        writer.WriteEndArray();
    }

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public System.Text.Json.Serialization.Metadata.JsonTypeInfo<SylaZa.Infrastructure.Responses.KeptExtractionRecord> KeptExtractionRecord
    {
        // Caches lazily in the same way as AssertionResultRecordArray, using its own backing
        // field.
        get => _KeptExtractionRecord ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<SylaZa.Infrastructure.Responses.KeptExtractionRecord>)Options.GetTypeInfo(typeof(SylaZa.Infrastructure.Responses.KeptExtractionRecord));
    }

    /// <summary>
    /// Builds the object metadata for KeptExtractionRecord on the same pattern as the array case,
    /// with the object also wired for reading through a parameterized creator.
    /// </summary>
    private System.Text.Json.Serialization.Metadata.JsonTypeInfo<SylaZa.Infrastructure.Responses.KeptExtractionRecord> Create_KeptExtractionRecord(System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<SylaZa.Infrastructure.Responses.KeptExtractionRecord>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<SylaZa.Infrastructure.Responses.KeptExtractionRecord> jsonTypeInfo))
        {
            var objectInfo = new System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<SylaZa.Infrastructure.Responses.KeptExtractionRecord>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new SylaZa.Infrastructure.Responses.KeptExtractionRecord() { Extraction = (SylaZa.Infrastructure.Collections.ExtractionRecord)args[0], Saved = (bool)args[1], Value = (string?)args[2], Secret = (bool)args[3], SavedIn = (string?)args[4], EnvironmentName = (string?)args[5], Failure = (string?)args[6] },
                PropertyMetadataInitializer = _ => KeptExtractionRecordPropInit(options),
                ConstructorParameterMetadataInitializer = KeptExtractionRecordCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(SylaZa.Infrastructure.Responses.KeptExtractionRecord).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                SerializeHandler = KeptExtractionRecordSerializeHandler
            };

            jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<SylaZa.Infrastructure.Responses.KeptExtractionRecord>(options, objectInfo);
            // As with the array metadata, the numbers are left at default handling.
            jsonTypeInfo.NumberHandling = default;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
