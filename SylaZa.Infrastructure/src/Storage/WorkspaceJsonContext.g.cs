#nullable enable annotations
#nullable disable warnings
#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0219 // Variable assigned but never used
#pragma warning disable CS8597 // Thrown value may be null.
#pragma warning disable SYSLIB1104 // A source generator was unable to generate property setter for...
namespace SylaZa.Infrastructure.Storage
{
    using global::System;
    using global::System.Buffers;
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using global::System.Diagnostics;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Globalization;
    using global::System.IO;
    using global::System.Runtime.CompilerServices;
    using global::System.Text.Encodings.Web;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    internal sealed partial class StoredJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private static JsonPropertyInfo[] CookieRecordPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[10];
            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Infrastructure.Cookies.CookieRecord),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Infrastructure.Cookies.CookieRecord)obj).Name,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Infrastructure.Cookies.CookieRecord).GetProperty("Name", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<System.Type>(), null)
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Infrastructure.Cookies.CookieRecord),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Infrastructure.Cookies.CookieRecord)obj).Value,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Value",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Infrastructure.Cookies.CookieRecord).GetProperty("Value", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<System.Type>(), null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Infrastructure.Cookies.CookieRecord),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Infrastructure.Cookies.CookieRecord)obj).Domain,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Domain",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Infrastructure.Cookies.CookieRecord).GetProperty("Domain", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<System.Type>(), null)
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;
            var info3 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Infrastructure.Cookies.CookieRecord),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Infrastructure.Cookies.CookieRecord)obj).HostOnly,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HostOnly",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Infrastructure.Cookies.CookieRecord).GetProperty("HostOnly", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<System.Type>(), null)
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<bool>(options, info3);
            var info4 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Infrastructure.Cookies.CookieRecord),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Infrastructure.Cookies.CookieRecord)obj).Path,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Path",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Infrastructure.Cookies.CookieRecord).GetProperty("Path", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<System.Type>(), null)
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo<string>(options, info4);
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;
            var info5 = new JsonPropertyInfoValues<global::System.DateTimeOffset?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Infrastructure.Cookies.CookieRecord),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Infrastructure.Cookies.CookieRecord)obj).Expires,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Expires",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Infrastructure.Cookies.CookieRecord).GetProperty("Expires", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.DateTimeOffset?), global::System.Array.Empty<System.Type>(), null)
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset?>(options, info5);
            var info6 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Infrastructure.Cookies.CookieRecord),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Infrastructure.Cookies.CookieRecord)obj).Secure,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Secure",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Infrastructure.Cookies.CookieRecord).GetProperty("Secure", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<System.Type>(), null)
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo<bool>(options, info6);
            var info7 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Infrastructure.Cookies.CookieRecord),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Infrastructure.Cookies.CookieRecord)obj).HttpOnly,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HttpOnly",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Infrastructure.Cookies.CookieRecord).GetProperty("HttpOnly", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<System.Type>(), null)
            };
            properties[7] = JsonMetadataServices.CreatePropertyInfo<bool>(options, info7);
            var info8 = new JsonPropertyInfoValues<global::SylaZa.Domain.Cookies.CookieSameSite>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Infrastructure.Cookies.CookieRecord),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Infrastructure.Cookies.CookieRecord)obj).SameSite,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SameSite",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Infrastructure.Cookies.CookieRecord).GetProperty("SameSite", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(global::SylaZa.Domain.Cookies.CookieSameSite), global::System.Array.Empty<System.Type>(), null)
            };
            properties[8] = JsonMetadataServices.CreatePropertyInfo<global::SylaZa.Domain.Cookies.CookieSameSite>(options, info8);
            var info9 = new JsonPropertyInfoValues<global::System.DateTimeOffset>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Infrastructure.Cookies.CookieRecord),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Infrastructure.Cookies.CookieRecord)obj).Created,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Created",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Infrastructure.Cookies.CookieRecord).GetProperty("Created", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.DateTimeOffset), global::System.Array.Empty<System.Type>(), null)
            };
            properties[9] = JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset>(options, info9);
            return properties;
        }

        private void CookieRecordSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::SylaZa.Infrastructure.Cookies.CookieRecord? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_name, value.Name);
            writer.WriteString(PropName_value, value.Value);
            writer.WriteString(PropName_domain, value.Domain);
            writer.WriteBoolean(PropName_hostOnly, value.HostOnly);
            writer.WriteString(PropName_path, value.Path);
            writer.WritePropertyName(PropName_expires);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Expires, NullableDateTimeOffset);
            writer.WriteBoolean(PropName_secure, value.Secure);
            writer.WriteBoolean(PropName_httpOnly, value.HttpOnly);
            writer.WritePropertyName(PropName_sameSite);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.SameSite, CookieSameSite);
            writer.WriteString(PropName_created, value.Created);
            writer.WriteEndObject();
        }
        private static JsonParameterInfoValues[] CookieRecordCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                Name = "Name",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "Value",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "Domain",
                ParameterType = typeof(string),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "HostOnly",
                ParameterType = typeof(bool),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "Path",
                ParameterType = typeof(string),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "Expires",
                ParameterType = typeof(global::System.DateTimeOffset?),
                Position = 5,
                IsNullable = true,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "Secure",
                ParameterType = typeof(bool),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "HttpOnly",
                ParameterType = typeof(bool),
                Position = 7,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "SameSite",
                ParameterType = typeof(global::SylaZa.Domain.Cookies.CookieSameSite),
                Position = 8,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new JsonParameterInfoValues
            {
                Name = "Created",
                ParameterType = typeof(global::System.DateTimeOffset),
                Position = 9,
                IsNullable = false,
                IsMemberInitializer = true
            }
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Infrastructure.Environments.GlobalsRecord> GlobalsRecord
        {
            get => _GlobalsRecord ??= (JsonTypeInfo<global::SylaZa.Infrastructure.Environments.GlobalsRecord>)Options.GetTypeInfo(typeof(global::SylaZa.Infrastructure.Environments.GlobalsRecord));
        }

        private JsonTypeInfo<global::SylaZa.Infrastructure.Environments.GlobalsRecord> Create_GlobalsRecord(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::SylaZa.Infrastructure.Environments.GlobalsRecord>(options, out JsonTypeInfo<global::SylaZa.Infrastructure.Environments.GlobalsRecord> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::SylaZa.Infrastructure.Environments.GlobalsRecord> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::SylaZa.Infrastructure.Environments.GlobalsRecord
                    {
                        Version = ((global::System.Nullable<int>)args[0]),
                        Variables = ((global::SylaZa.Infrastructure.Collections.VariableRecord[])args[1])
                    },
                    PropertyMetadataInitializer = _ => GlobalsRecordPropInit(options),
                    ConstructorParameterMetadataInitializer = GlobalsRecordCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::SylaZa.Infrastructure.Environments.GlobalsRecord).GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<System.Type>(), null),
                    SerializeHandler = GlobalsRecordSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::SylaZa.Infrastructure.Environments.GlobalsRecord>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] GlobalsRecordPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[2];
            var info0 = new JsonPropertyInfoValues<global::System.Nullable<int>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Infrastructure.Environments.GlobalsRecord),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Infrastructure.Environments.GlobalsRecord)obj).Version,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Version",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Infrastructure.Environments.GlobalsRecord).GetProperty("Version", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Nullable<int>), global::System.Array.Empty<System.Type>(), null)
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<int>>(options, info0);
            var info1 = new JsonPropertyInfoValues<global::SylaZa.Infrastructure.Collections.VariableRecord[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Infrastructure.Environments.GlobalsRecord),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Infrastructure.Environments.GlobalsRecord)obj).Variables,
                Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Variables",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Infrastructure.Environments.GlobalsRecord).GetProperty("Variables", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(global::SylaZa.Infrastructure.Collections.VariableRecord[]), global::System.Array.Empty<System.Type>(), null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<global::SylaZa.Infrastructure.Collections.VariableRecord[]>(options, info1);
            return properties;
        }

        private void GlobalsRecordSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::SylaZa.Infrastructure.Environments.GlobalsRecord? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName(PropName_version);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Version, NullableInt32);
            writer.WritePropertyName(PropName_variables);
            VariableRecordArraySerializeHandler(writer, value.Variables);
            writer.WriteEndObject();
        }
    }
}
#pragma warning restore CS0162 // Unreachable code
#pragma warning restore CS0219 // Variable assigned but never used
#pragma warning restore CS8597 // Thrown value may be null.
#pragma warning restore SYSLIB1104 // A source generator was unable to generate property setter for...
