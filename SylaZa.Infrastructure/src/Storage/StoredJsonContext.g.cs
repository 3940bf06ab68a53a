namespace SylaZa.Infrastructure.Storage
{
    internal sealed partial class StoredJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private void ContentRecordSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::SylaZa.Infrastructure.Collections.ContentRecord? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName(PropName_version);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Version, NullableInt32);
            writer.WritePropertyName(PropName_folders);
            this.FolderRecordArraySerializeHandler(writer, value.Folders);
            writer.WritePropertyName(PropName_requests);
            this.RequestRecordArraySerializeHandler(writer, value.Requests);
            writer.WritePropertyName(PropName_environments);
            this.EnvironmentRecordArraySerializeHandler(writer, value.Environments);
            writer.WriteString(PropName_activeEnvironmentId, value.ActiveEnvironmentId);
            writer.WritePropertyName(PropName_settings);
            this.SettingsRecordSerializeHandler(writer, value.Settings);
            writer.WritePropertyName(PropName_specification);
            this.SpecificationRecordSerializeHandler(writer, value.Specification);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ContentRecordCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Version",
                ParameterType = typeof(int?),
                Position = 0,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Folders",
                ParameterType = typeof(global::SylaZa.Infrastructure.Collections.FolderRecord[]),
                Position = 1,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Requests",
                ParameterType = typeof(global::SylaZa.Infrastructure.Collections.RequestRecord[]),
                Position = 2,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Environments",
                ParameterType = typeof(global::SylaZa.Infrastructure.Collections.EnvironmentRecord[]),
                Position = 3,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "ActiveEnvironmentId",
                ParameterType = typeof(string),
                Position = 4,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Settings",
                ParameterType = typeof(global::SylaZa.Infrastructure.Collections.SettingsRecord),
                Position = 5,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Specification",
                ParameterType = typeof(global::SylaZa.Infrastructure.Collections.SpecificationRecord),
                Position = 6,
                IsNullable = true,
                IsMemberInitializer = true,
            },
        };

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Infrastructure.Collections.EnvironmentRecord> EnvironmentRecord
        {
            get => _EnvironmentRecord ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Infrastructure.Collections.EnvironmentRecord>)Options.GetTypeInfo(typeof(global::SylaZa.Infrastructure.Collections.EnvironmentRecord));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Infrastructure.Collections.EnvironmentRecord> Create_EnvironmentRecord(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::SylaZa.Infrastructure.Collections.EnvironmentRecord>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Infrastructure.Collections.EnvironmentRecord> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::SylaZa.Infrastructure.Collections.EnvironmentRecord> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::SylaZa.Infrastructure.Collections.EnvironmentRecord(){Id = (string?)args[0], Name = (string?)args[1], Variables = (global::SylaZa.Infrastructure.Collections.VariableRecord[])args[2]},
                    PropertyMetadataInitializer = _ => EnvironmentRecordPropInit(options),
                    ConstructorParameterMetadataInitializer = EnvironmentRecordCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::SylaZa.Infrastructure.Collections.EnvironmentRecord).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = this.EnvironmentRecordSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::SylaZa.Infrastructure.Collections.EnvironmentRecord>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] EnvironmentRecordPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] props = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Infrastructure.Collections.EnvironmentRecord),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Infrastructure.Collections.EnvironmentRecord)obj).Id,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Infrastructure.Collections.EnvironmentRecord).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };
            props[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Infrastructure.Collections.EnvironmentRecord),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Infrastructure.Collections.EnvironmentRecord)obj).Name,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Infrastructure.Collections.EnvironmentRecord).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };
            props[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::SylaZa.Infrastructure.Collections.VariableRecord[]>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Infrastructure.Collections.EnvironmentRecord),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Infrastructure.Collections.EnvironmentRecord)obj).Variables,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Variables",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Infrastructure.Collections.EnvironmentRecord).GetProperty("Variables", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::SylaZa.Infrastructure.Collections.VariableRecord[]), global::System.Array.Empty<global::System.Type>(), null)
            };
            props[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            return props;
        }

        private void EnvironmentRecordSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::SylaZa.Infrastructure.Collections.EnvironmentRecord value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_id, value.Id);
            writer.WriteString(PropName_name, value.Name);
            writer.WritePropertyName(PropName_variables);
            this.VariableRecordArraySerializeHandler(writer, value.Variables);
            writer.WriteEndObject();
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] EnvironmentRecordCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Id",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Name",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Variables",
                ParameterType = typeof(global::SylaZa.Infrastructure.Collections.VariableRecord[]),
                Position = 2,
                IsNullable = true,
                IsMemberInitializer = true,
            },
        };

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Infrastructure.Collections.EnvironmentRecord[]> EnvironmentRecordArray
        {
            get => _EnvironmentRecordArray ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Infrastructure.Collections.EnvironmentRecord[]>)Options.GetTypeInfo(typeof(global::SylaZa.Infrastructure.Collections.EnvironmentRecord[]));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Infrastructure.Collections.EnvironmentRecord[]> Create_EnvironmentRecordArray(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::SylaZa.Infrastructure.Collections.EnvironmentRecord[]>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Infrastructure.Collections.EnvironmentRecord[]> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::SylaZa.Infrastructure.Collections.EnvironmentRecord[]> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = this.EnvironmentRecordArraySerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo<global::SylaZa.Infrastructure.Collections.EnvironmentRecord>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void EnvironmentRecordArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::SylaZa.Infrastructure.Collections.EnvironmentRecord[]? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Length; i++)
            {
                this.EnvironmentRecordSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Infrastructure.Collections.ExtractionRecord> ExtractionRecord
        {
            get => _ExtractionRecord ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Infrastructure.Collections.ExtractionRecord>)Options.GetTypeInfo(typeof(global::SylaZa.Infrastructure.Collections.ExtractionRecord));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Infrastructure.Collections.ExtractionRecord> Create_ExtractionRecord(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::SylaZa.Infrastructure.Collections.ExtractionRecord>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Infrastructure.Collections.ExtractionRecord> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::SylaZa.Infrastructure.Collections.ExtractionRecord> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::SylaZa.Infrastructure.Collections.ExtractionRecord(){Enabled = (bool?)args[0], Source = (string?)args[1], Selector = (string?)args[2], Expression = (string?)args[3], Variable = (string?)args[4], Destination = (string?)args[5]},
                    PropertyMetadataInitializer = _ => ExtractionRecordPropInit(options),
                    ConstructorParameterMetadataInitializer = ExtractionRecordCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::SylaZa.Infrastructure.Collections.ExtractionRecord).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = this.ExtractionRecordSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::SylaZa.Infrastructure.Collections.ExtractionRecord>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
