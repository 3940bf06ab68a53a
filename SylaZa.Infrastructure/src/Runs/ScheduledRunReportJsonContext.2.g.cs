#nullable enable
#pragma warning disable
namespace SylaZa.Infrastructure.Runs
{
    internal sealed partial class ScheduledRunReportJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ExtractionDraftPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[6];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Extraction.ExtractionDraft),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Extraction.ExtractionDraft)obj).Enabled,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Enabled",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Extraction.ExtractionDraft).GetProperty("Enabled", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info0);
            properties[0].IsRequired = true;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::SylaZa.Contracts.Extraction.ExtractionOrigin>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Extraction.ExtractionDraft),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Extraction.ExtractionDraft)obj).Origin,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Origin",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Extraction.ExtractionDraft).GetProperty("Origin", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::SylaZa.Contracts.Extraction.ExtractionOrigin), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::SylaZa.Contracts.Extraction.ExtractionOrigin>(options, info1);
            properties[1].IsRequired = true;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Extraction.ExtractionDraft),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Extraction.ExtractionDraft)obj).Selector,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Selector",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Extraction.ExtractionDraft).GetProperty("Selector", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info2);
            properties[2].IsRequired = true;
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Extraction.ExtractionDraft),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Extraction.ExtractionDraft)obj).Expression,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Expression",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Extraction.ExtractionDraft).GetProperty("Expression", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Extraction.ExtractionDraft),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Extraction.ExtractionDraft)obj).Variable,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Variable",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Extraction.ExtractionDraft).GetProperty("Variable", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string?>(options, info4);
            properties[4].IsRequired = true;
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::SylaZa.Contracts.Extraction.ExtractionScope>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Extraction.ExtractionDraft),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Extraction.ExtractionDraft)obj).Scope,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Scope",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Extraction.ExtractionDraft).GetProperty("Scope", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::SylaZa.Contracts.Extraction.ExtractionScope), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::SylaZa.Contracts.Extraction.ExtractionScope>(options, info5);
            properties[5].IsRequired = true;
            return properties;
        }

        private void ExtractionDraftSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::SylaZa.Contracts.Extraction.ExtractionDraft? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteBoolean(PropName_enabled, value.Enabled);
            writer.WritePropertyName(PropName_origin);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Origin, ExtractionOrigin);
            writer.WriteString(PropName_selector, value.Selector);
            writer.WriteString(PropName_expression, value.Expression);
            writer.WriteString(PropName_variable, value.Variable);
            writer.WritePropertyName(PropName_scope);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Scope, ExtractionScope);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ExtractionDraftCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
            {
                Name = "Enabled",
                ParameterType = typeof(bool),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
            {
                Name = "Origin",
                ParameterType = typeof(global::SylaZa.Contracts.Extraction.ExtractionOrigin),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
            {
                Name = "Selector",
                ParameterType = typeof(string),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
            {
                Name = "Expression",
                ParameterType = typeof(string),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
            {
                Name = "Variable",
                ParameterType = typeof(string),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
            {
                Name = "Scope",
                ParameterType = typeof(global::SylaZa.Contracts.Extraction.ExtractionScope),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Extraction.ExtractionOrigin> ExtractionOrigin
        {
            get => _ExtractionOrigin ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Extraction.ExtractionOrigin>)Options.GetTypeInfo(typeof(global::SylaZa.Contracts.Extraction.ExtractionOrigin));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Extraction.ExtractionOrigin> Create_ExtractionOrigin(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::SylaZa.Contracts.Extraction.ExtractionOrigin>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Extraction.ExtractionOrigin> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::SylaZa.Contracts.Extraction.ExtractionOrigin), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::SylaZa.Contracts.Extraction.ExtractionOrigin>(), options, true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::SylaZa.Contracts.Extraction.ExtractionOrigin>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Extraction.ExtractionOutcome> ExtractionOutcome
        {
            get => _ExtractionOutcome ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Extraction.ExtractionOutcome>)Options.GetTypeInfo(typeof(global::SylaZa.Contracts.Extraction.ExtractionOutcome));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Extraction.ExtractionOutcome> Create_ExtractionOutcome(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::SylaZa.Contracts.Extraction.ExtractionOutcome>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Extraction.ExtractionOutcome> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::SylaZa.Contracts.Extraction.ExtractionOutcome>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::SylaZa.Contracts.Extraction.ExtractionOutcome { Extraction = (global::SylaZa.Contracts.Extraction.ExtractionDraft)args[0], Saved = (bool)args[1], Value = (string?)args[2], Secret = (bool)args[3], SavedIn = (global::SylaZa.Contracts.Extraction.ExtractionScope?)args[4], EnvironmentName = (string?)args[5], Reason = (global::SylaZa.Contracts.Extraction.ExtractionReason?)args[6] },
                    PropertyMetadataInitializer = _ => ExtractionOutcomePropInit(options),
                    ConstructorParameterMetadataInitializer = ExtractionOutcomeCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Extraction.ExtractionOutcome).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = ExtractionOutcomeSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::SylaZa.Contracts.Extraction.ExtractionOutcome>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
