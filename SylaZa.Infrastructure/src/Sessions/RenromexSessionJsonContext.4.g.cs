#nullable enable

#pragma warning disable CS0219 // Variable is assigned but its value is never used
#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0164 // Label is unreachable
#pragma warning disable CA1507 // Use nameof to express symbol names

namespace SylaZa.Infrastructure.Sessions
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Runtime.CompilerServices;
    using System.Text.Encodings.Web;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;

    internal sealed partial class RenromexSessionJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// The source-generated options associated with this context.
        /// </summary>
        protected override global::System.Text.Json.JsonSerializerOptions? GeneratedSerializerOptions { get; } = s_defaultOptions;

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.PathParameterValue>> IReadOnlyListPathParameterValue => _IReadOnlyListPathParameterValue ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.PathParameterValue>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.PathParameterValue>));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.PathParameterValue>> Create_IReadOnlyListPathParameterValue(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.PathParameterValue>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.PathParameterValue>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.PathParameterValue>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListPathParameterValueSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.PathParameterValue>, global::SylaZa.Contracts.Requests.PathParameterValue>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void IReadOnlyListPathParameterValueSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.PathParameterValue>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::SylaZa.Contracts.Requests.PathParameterValue element in value)
            {
                PathParameterValueSerializeHandler(writer, element);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.RequestRow>> IReadOnlyListRequestRow => _IReadOnlyListRequestRow ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.RequestRow>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.RequestRow>));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.RequestRow>> Create_IReadOnlyListRequestRow(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.RequestRow>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.RequestRow>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.RequestRow>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListRequestRowSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.RequestRow>, global::SylaZa.Contracts.Requests.RequestRow>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void IReadOnlyListRequestRowSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.RequestRow>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::SylaZa.Contracts.Requests.RequestRow element in value)
            {
                RequestRowSerializeHandler(writer, element);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthField>> IReadOnlyListOAuthField => _IReadOnlyListOAuthField ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthField>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthField>));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthField>> Create_IReadOnlyListOAuthField(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthField>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthField>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthField>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListOAuthFieldSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthField>, global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthField>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void IReadOnlyListOAuthFieldSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthField>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthField element in value)
            {
                global::System.Text.Json.JsonSerializer.Serialize(writer, element, OAuthField);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::System.Guid>> IReadOnlyListGuid => _IReadOnlyListGuid ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::System.Guid>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::System.Guid>));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::System.Guid>> Create_IReadOnlyListGuid(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.IReadOnlyList<global::System.Guid>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::System.Guid>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::System.Guid>> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = IReadOnlyListGuidSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::System.Guid>, global::System.Guid>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void IReadOnlyListGuidSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::System.Guid>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (global::System.Guid element in value)
            {
                writer.WriteStringValue(element);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Guid> Guid => _Guid ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Guid>)Options.GetTypeInfo(typeof(global::System.Guid));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Guid> Create_Guid(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Guid>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Guid> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Guid>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GuidConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Guid?> NullableGuid => _NullableGuid ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Guid?>)Options.GetTypeInfo(typeof(global::System.Guid?));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Guid?> Create_NullableGuid(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Guid?>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Guid?> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter<global::System.Guid?> converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<global::System.Guid>(options);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Guid?>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> Int32 => _Int32 ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int>)Options.GetTypeInfo(typeof(int));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> Create_Int32(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<int>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<int>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.Int32Converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int?> NullableInt32 => _NullableInt32 ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int?>)Options.GetTypeInfo(typeof(int?));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int?> Create_NullableInt32(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<int?>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int?> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter<int?> converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<int>(options);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<int?>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> String => _String ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string>)Options.GetTypeInfo(typeof(string));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> Create_String(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<string>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<string>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.StringConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Initializes a new instance of the source generated <see cref="global::SylaZa.Infrastructure.Sessions.RenromexSessionJsonContext"/>
        /// class.
        /// </summary>
        public RenromexSessionJsonContext() : base(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the source generated <see cref="global::SylaZa.Infrastructure.Sessions.RenromexSessionJsonContext"/>
        /// class using the provider run-time <see cref="global::System.Text.Json.JsonSerializerOptions"/>.
        /// </summary>
        public RenromexSessionJsonContext(global::System.Text.Json.JsonSerializerOptions? options) : base(options)
        {
        }

        private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(global::System.Text.Json.JsonSerializerOptions options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<TJsonMetadataType> jsonTypeInfo)
        {
            global::System.Text.Json.Serialization.JsonConverter? converter = GetRuntimeConverterForType(typeof(TJsonMetadataType), options);
            if (converter != null)
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, converter);
                return true;
            }

            jsonTypeInfo = null!;
            return false;
        }

        private static global::System.Text.Json.Serialization.JsonConverter? GetRuntimeConverterForType(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            for (int i = 0; i < options.Converters.Count; i++)
            {
                global::System.Text.Json.Serialization.JsonConverter? converter = options.Converters[i];
                if (converter != null && converter.CanConvert(type))
                {
                    return ExpandConverter(type, converter, options, validateCanConvert: false);
                }
            }

            return null;
        }

        private static global::System.Text.Json.Serialization.JsonConverter ExpandConverter(global::System.Type type, global::System.Text.Json.Serialization.JsonConverter converter, global::System.Text.Json.JsonSerializerOptions options, bool validateCanConvert = true)
        {
            if (validateCanConvert && !converter.CanConvert(type))
            {
                throw new global::System.InvalidOperationException($"The converter '{converter.GetType()}' is not compatible with the type '{type}'.");
            }

            if (converter is global::System.Text.Json.Serialization.JsonConverterFactory factory)
            {
                converter = factory.CreateConverter(type, options);
                if (converter is null or global::System.Text.Json.Serialization.JsonConverterFactory)
                {
                    throw new global::System.InvalidOperationException($"The converter '{factory.GetType()}' cannot return null or a JsonConverterFactory instance.");
                }
            }

            return converter;
        }

        /// <summary>
        /// Gets the JSON serialization contract for a given type.
        /// </summary>
        /// <param name="type">The type for which to retrieve the JSON contract.</param>
        /// <returns>The JSON contract for the specified type, or <see langword="null"/> if the type isn't included in the current <see cref="global::System.Text.Json.Serialization.JsonSerializerContext"/>.</returns>
        public override global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? GetTypeInfo(global::System.Type type)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? jsonTypeInfo;
            Options.TryGetTypeInfo(type, out jsonTypeInfo);
            return jsonTypeInfo;
        }

        global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver.GetTypeInfo(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            if (type == typeof(bool))
            {
                return Create_Boolean(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Assertions.AssertionComparison))
            {
                return Create_AssertionComparison(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Assertions.AssertionDraft))
            {
                return Create_AssertionDraft(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Assertions.AssertionSubject))
            {
                return Create_AssertionSubject(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Environments.VariableDraft))
            {
                return Create_VariableDraft(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Extraction.ExtractionDraft))
            {
                return Create_ExtractionDraft(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Extraction.ExtractionOrigin))
            {
                return Create_ExtractionOrigin(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Extraction.ExtractionScope))
            {
                return Create_ExtractionScope(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Requests.ApiKeyLocation))
            {
                return Create_ApiKeyLocation(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Requests.AuthDraft))
            {
                return Create_AuthDraft(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Requests.AuthType))
            {
                return Create_AuthType(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Requests.AuthType?))
            {
                return Create_NullableAuthType(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Requests.BodyDraft))
            {
                return Create_BodyDraft(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Requests.BodyType))
            {
                return Create_BodyType(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Requests.MultipartRow))
            {
                return Create_MultipartRow(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Requests.MultipartRowKind))
            {
                return Create_MultipartRowKind(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Requests.PathParameterValue))
            {
                return Create_PathParameterValue(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Requests.RequestDraft))
            {
                return Create_RequestDraft(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Requests.RequestLabel))
            {
                return Create_RequestLabel(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Requests.RequestMethod))
            {
                return Create_RequestMethod(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Requests.RequestRow))
            {
                return Create_RequestRow(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Requests.ScopeSettingsDraft))
            {
                return Create_ScopeSettingsDraft(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Sessions.RenromexSession))
            {
                return Create_RenromexSession(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Sessions.RenromexTab))
            {
                return Create_RenromexTab(options);
            }

            if (type == typeof(global::SylaZa.Contracts.Sessions.RenromexTabKind))
            {
                return Create_RenromexTabKind(options);
            }

            if (type == typeof(global::Jalronor.Sdk.Desktop.Credentials.AwsCredentialSource))
            {
                return Create_AwsCredentialSource(options);
            }

            if (type == typeof(global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthClientSettings))
            {
                return Create_OAuthClientSettings(options);
            }

            if (type == typeof(global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthField))
            {
                return Create_OAuthField(options);
            }

            if (type == typeof(global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthFlow))
            {
                return Create_OAuthFlow(options);
            }

            if (type == typeof(global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthRedirectHost))
            {
                return Create_OAuthRedirectHost(options);
            }

            if (type == typeof(global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthSecretPlacement))
            {
                return Create_OAuthSecretPlacement(options);
            }

            if (type == typeof(global::Jalronor.Sdk.Desktop.Sessions.EditorSession<global::SylaZa.Contracts.Sessions.RenromexTab>))
            {
                return Create_EditorSessionRenromexTab(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyDictionary<string, string>))
            {
                return Create_IReadOnlyDictionaryStringString(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Assertions.AssertionDraft>))
            {
                return Create_IReadOnlyListAssertionDraft(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Environments.VariableDraft>))
            {
                return Create_IReadOnlyListVariableDraft(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Extraction.ExtractionDraft>))
            {
                return Create_IReadOnlyListExtractionDraft(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.MultipartRow>))
            {
                return Create_IReadOnlyListMultipartRow(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.PathParameterValue>))
            {
                return Create_IReadOnlyListPathParameterValue(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.RequestRow>))
            {
                return Create_IReadOnlyListRequestRow(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthField>))
            {
                return Create_IReadOnlyListOAuthField(options);
            }

            if (type == typeof(global::System.Collections.Generic.IReadOnlyList<global::System.Guid>))
            {
                return Create_IReadOnlyListGuid(options);
            }

            if (type == typeof(global::System.Guid))
            {
                return Create_Guid(options);
            }

            if (type == typeof(global::System.Guid?))
            {
                return Create_NullableGuid(options);
            }

            if (type == typeof(int))
            {
                return Create_Int32(options);
            }

            if (type == typeof(int?))
            {
                return Create_NullableInt32(options);
            }

            if (type == typeof(string))
            {
                return Create_String(options);
            }

            return null;
        }
    }
}
