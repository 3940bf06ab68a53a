/*
 * Builds System.Text.Json metadata for the ApiKeyLocation enum and the AuthDraft object so this
 * serializer context can read and write them. Each Create_ method first asks whether the options
 * register a converter for the type at runtime, and builds its own metadata only when none exists.
 * Both paths then mark the result with this context as its resolver. The AuthDraft property
 * fetches its metadata through Options.GetTypeInfo and caches it.
 */
#nullable disable annotations
#nullable enable warnings

namespace SylaZa.Infrastructure.Sessions
{
    internal sealed partial class RenromexSessionJsonContext
    {
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Requests.ApiKeyLocation>? Create_ApiKeyLocation(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When the options already register a converter for ApiKeyLocation, that converter's
            // type info is kept and the string-enum setup below is skipped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::SylaZa.Contracts.Requests.ApiKeyLocation>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Requests.ApiKeyLocation>? jsonTypeInfo))
            {
                // JsonStringEnumConverter writes the enum as its member name instead of its
                // number, and ExpandConverter resolves that converter against the options.
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::SylaZa.Contracts.Requests.ApiKeyLocation), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::SylaZa.Contracts.Requests.ApiKeyLocation>(), options, true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::SylaZa.Contracts.Requests.ApiKeyLocation>(options, converter);
            }
            // This is set in both branches, so even a runtime-converter result is marked as coming
            // from this context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Requests.AuthDraft>? Create_AuthDraft(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::SylaZa.Contracts.Requests.AuthDraft>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Requests.AuthDraft> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::SylaZa.Contracts.Requests.AuthDraft>
                {
                    // args is positional. Index 0 becomes Type and index 20 becomes
                    // SecretUnreadOf, so this order must match the parameter metadata from
                    // AuthDraftCtorParamInit. The object itself is built with an object
                    // initializer.
                    ObjectWithParameterizedConstructorCreator = static args => new global::SylaZa.Contracts.Requests.AuthDraft { Type = ((global::SylaZa.Contracts.Requests.AuthType)args[0]), Token = ((string?)args[1]), User = ((string?)args[2]), Password = ((string?)args[3]), Domain = ((string?)args[4]), KeyName = ((string?)args[5]), KeyLocation = ((global::SylaZa.Contracts.Requests.ApiKeyLocation)args[6]), KeyValue = ((string?)args[7]), AwsSource = ((global::Jalronor.Sdk.Desktop.Credentials.AwsCredentialSource)args[8]), AwsProfile = ((string?)args[9]), AwsAccessKeyId = ((string?)args[10]), AwsSecretKey = ((string?)args[11]), AwsSessionToken = ((string?)args[12]), AwsRegion = ((string?)args[13]), AwsService = ((string?)args[14]), AwsSignBody = ((bool)args[15]), OAuth = ((global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthClientSettings?)args[16]), OAuthClientSecret = ((string?)args[17]), OAuthPassword = ((string?)args[18]), OAuthPrefix = ((string?)args[19]), SecretUnreadOf = ((global::SylaZa.Contracts.Requests.AuthType?)args[20]) },
                    PropertyMetadataInitializer = _ => AuthDraftPropInit(options),
                    ConstructorParameterMetadataInitializer = AuthDraftCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Requests.AuthDraft).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = AuthDraftSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::SylaZa.Contracts.Requests.AuthDraft>(options, objectInfo);
                // The default value means this type adds no number-handling override of its own.
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// The first access resolves the metadata and stores it in _AuthDraft, and later accesses
        /// return the cached instance.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Requests.AuthDraft> AuthDraft => _AuthDraft ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Requests.AuthDraft>)Options.GetTypeInfo(typeof(global::SylaZa.Contracts.Requests.AuthDraft));
    }
}
