namespace SylaZa.Infrastructure.Sessions
{
    internal sealed partial class RenromexSessionJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] RenromexSessionPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[6];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Jalronor.Sdk.Desktop.Sessions.EditorSession<global::SylaZa.Contracts.Sessions.RenromexTab>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Sessions.RenromexSession),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Sessions.RenromexSession)obj).Editor,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Editor",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Sessions.RenromexSession).GetProperty("Editor", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::Jalronor.Sdk.Desktop.Sessions.EditorSession<global::SylaZa.Contracts.Sessions.RenromexTab>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsRequired = true;
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::System.Guid>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Sessions.RenromexSession),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Sessions.RenromexSession)obj).Expanded,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Expanded",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Sessions.RenromexSession).GetProperty("Expanded", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.Collections.Generic.IReadOnlyList<global::System.Guid>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Guid?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Sessions.RenromexSession),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Sessions.RenromexSession)obj).Selected,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Selected",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Sessions.RenromexSession).GetProperty("Selected", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.Guid?), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::SylaZa.Contracts.Requests.RequestLabel>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Sessions.RenromexSession),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Sessions.RenromexSession)obj).RequestLabel,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RequestLabel",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Sessions.RenromexSession).GetProperty("RequestLabel", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::SylaZa.Contracts.Requests.RequestLabel), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::System.Guid>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Sessions.RenromexSession),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Sessions.RenromexSession)obj).Favorites,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Favorites",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Sessions.RenromexSession).GetProperty("Favorites", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.Collections.Generic.IReadOnlyList<global::System.Guid>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Sessions.RenromexSession),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Sessions.RenromexSession)obj).FavoritesClosed,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FavoritesClosed",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Sessions.RenromexSession).GetProperty("FavoritesClosed", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(bool), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);
            return properties;
        }

        private void RenromexSessionSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::SylaZa.Contracts.Sessions.RenromexSession? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName(PropName_editor);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Editor, EditorSessionRenromexTab);
            writer.WritePropertyName(PropName_expanded);
            IReadOnlyListGuidSerializeHandler(writer, value.Expanded);
            writer.WritePropertyName(PropName_selected);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Selected, NullableGuid);
            writer.WritePropertyName(PropName_requestLabel);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.RequestLabel, RequestLabel);
            writer.WritePropertyName(PropName_favorites);
            IReadOnlyListGuidSerializeHandler(writer, value.Favorites);
            writer.WriteBoolean(PropName_favoritesClosed, value.FavoritesClosed);

            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] RenromexSessionCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Editor",
                ParameterType = typeof(global::Jalronor.Sdk.Desktop.Sessions.EditorSession<global::SylaZa.Contracts.Sessions.RenromexTab>),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Expanded",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::System.Guid>),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Selected",
                ParameterType = typeof(global::System.Guid?),
                Position = 2,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "RequestLabel",
                ParameterType = typeof(global::SylaZa.Contracts.Requests.RequestLabel),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Favorites",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::System.Guid>),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "FavoritesClosed",
                ParameterType = typeof(bool),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true,
            }
        };

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Sessions.RenromexTab> RenromexTab => _RenromexTab ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Sessions.RenromexTab>)Options.GetTypeInfo(typeof(global::SylaZa.Contracts.Sessions.RenromexTab));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Sessions.RenromexTab> Create_RenromexTab(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Sessions.RenromexTab>? jsonTypeInfo;
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::SylaZa.Contracts.Sessions.RenromexTab>(options, out jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::SylaZa.Contracts.Sessions.RenromexTab>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::SylaZa.Contracts.Sessions.RenromexTab
                    {
                        Id = (global::System.Guid)args[0],
                        Kind = (global::SylaZa.Contracts.Sessions.RenromexTabKind)args[1],
                        Draft = (global::SylaZa.Contracts.Requests.RequestDraft)args[2],
                        Settings = (global::SylaZa.Contracts.Requests.ScopeSettingsDraft)args[3],
                    },
                    PropertyMetadataInitializer = _ => RenromexTabPropInit(options),
                    ConstructorParameterMetadataInitializer = RenromexTabCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Sessions.RenromexTab).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = RenromexTabSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::SylaZa.Contracts.Sessions.RenromexTab>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] RenromexTabPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[5];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Guid>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Sessions.RenromexTab),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Sessions.RenromexTab)obj).Id,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Sessions.RenromexTab).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.Guid), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsRequired = true;
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::SylaZa.Contracts.Sessions.RenromexTabKind>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Sessions.RenromexTab),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Sessions.RenromexTab)obj).Kind,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Kind",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Sessions.RenromexTab).GetProperty("Kind", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::SylaZa.Contracts.Sessions.RenromexTabKind), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsRequired = true;
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::SylaZa.Contracts.Requests.RequestDraft>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Sessions.RenromexTab),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Sessions.RenromexTab)obj).Draft,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Draft",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Sessions.RenromexTab).GetProperty("Draft", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::SylaZa.Contracts.Requests.RequestDraft), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::SylaZa.Contracts.Requests.ScopeSettingsDraft>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Sessions.RenromexTab),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Sessions.RenromexTab)obj).Settings,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Settings",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Sessions.RenromexTab).GetProperty("Settings", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::SylaZa.Contracts.Requests.ScopeSettingsDraft), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Sessions.RenromexTab),
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.Always,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Key",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Sessions.RenromexTab).GetProperty("Key", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);
            properties[4].IsGetNullable = false;
            return properties;
        }
        private void RenromexTabSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::SylaZa.Contracts.Sessions.RenromexTab? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_id, value.Id);
            writer.WritePropertyName(PropName_kind);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Kind, RenromexTabKind);
            writer.WritePropertyName(PropName_draft);
            RequestDraftSerializeHandler(writer, value.Draft);
            writer.WritePropertyName(PropName_settings);
            ScopeSettingsDraftSerializeHandler(writer, value.Settings);

            writer.WriteEndObject();
        }
    }
}
