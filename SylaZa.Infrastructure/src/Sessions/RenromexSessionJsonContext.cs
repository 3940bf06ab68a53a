/*
 * Supplies System.Text.Json metadata for the session model: the root session type, the editor
 * session of tabs, the tab type, and every type reachable from them, such as assertion, variable,
 * extraction, request and OAuth settings drafts. Each type has a cached public property, which
 * asks Options for its type info, and a Create_ method that builds that info. Object types get
 * three helpers each: a property initializer that describes readable init-only members, a
 * constructor-parameter initializer that maps JSON values into an object initializer, and a
 * serialize handler that writes the object directly. The attribute options choose Web defaults,
 * enums written as strings and a custom converter for the tab-kind enum.
 */
#pragma warning disable CS9113, IL2026, IL3050, IL2055, IL2057, IL2067
namespace SylaZa.Infrastructure.Sessions
{
    using SylaZa.Contracts.Sessions;
    using Jalronor.Sdk.Desktop.Credentials;
    using Jalronor.Sdk.Desktop.OAuth.Settings;
    using Jalronor.Sdk.Desktop.Sessions;
    using System;
    using System.Buffers;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Converters;
    using System.Text.Json.Serialization.Metadata;
    using SylaZa.Contracts.Assertions;
    using SylaZa.Contracts.Environments;
    using SylaZa.Contracts.Extraction;
    using SylaZa.Contracts.Requests;
    [System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(JsonSerializerDefaults.Web, UseStringEnumConverter = true, Converters = new System.Type[] {
    typeof(RenromexTabKindConverter)})]
    [System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::SylaZa.Contracts.Sessions.RenromexSession))]
    [System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Jalronor.Sdk.Desktop.Sessions.EditorSession<global::SylaZa.Contracts.Sessions.RenromexTab>))]
    [System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::SylaZa.Contracts.Sessions.RenromexTab))]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "10.0.15.3008")]
    internal sealed partial class RenromexSessionJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        // One lazily filled cache per type, read and written only through the matching public
        // property; a null value means that property has not yet been read.
        private JsonTypeInfo<bool>? _Boolean;
        private JsonTypeInfo<global::SylaZa.Contracts.Assertions.AssertionComparison>? _AssertionComparison;
        private JsonTypeInfo<global::SylaZa.Contracts.Assertions.AssertionDraft>? _AssertionDraft;
        private JsonTypeInfo<global::SylaZa.Contracts.Assertions.AssertionSubject>? _AssertionSubject;
        private JsonTypeInfo<global::SylaZa.Contracts.Environments.VariableDraft>? _VariableDraft;
        private JsonTypeInfo<global::SylaZa.Contracts.Extraction.ExtractionDraft>? _ExtractionDraft;
        private JsonTypeInfo<global::SylaZa.Contracts.Extraction.ExtractionOrigin>? _ExtractionOrigin;
        private JsonTypeInfo<global::SylaZa.Contracts.Extraction.ExtractionScope>? _ExtractionScope;
        private JsonTypeInfo<global::SylaZa.Contracts.Requests.ApiKeyLocation>? _ApiKeyLocation;
        private JsonTypeInfo<global::SylaZa.Contracts.Requests.AuthDraft>? _AuthDraft;
        private JsonTypeInfo<global::SylaZa.Contracts.Requests.AuthType>? _AuthType;
        // Nullable AuthType gets its own cache because AuthType? and AuthType resolve to different
        // JsonTypeInfo instances, each with its own converter handling.
        private JsonTypeInfo<global::SylaZa.Contracts.Requests.AuthType?>? _NullableAuthType;
        private JsonTypeInfo<global::SylaZa.Contracts.Requests.BodyDraft>? _BodyDraft;
        private JsonTypeInfo<global::SylaZa.Contracts.Requests.BodyType>? _BodyType;
        private JsonTypeInfo<global::SylaZa.Contracts.Requests.MultipartRow>? _MultipartRow;
        private JsonTypeInfo<global::SylaZa.Contracts.Requests.MultipartRowKind>? _MultipartRowKind;
        private JsonTypeInfo<global::SylaZa.Contracts.Requests.PathParameterValue>? _PathParameterValue;
        private JsonTypeInfo<global::SylaZa.Contracts.Requests.RequestDraft>? _RequestDraft;
        private JsonTypeInfo<global::SylaZa.Contracts.Requests.RequestLabel>? _RequestLabel;
        private JsonTypeInfo<global::SylaZa.Contracts.Requests.RequestMethod>? _RequestMethod;
        private JsonTypeInfo<global::SylaZa.Contracts.Requests.RequestRow>? _RequestRow;
        private JsonTypeInfo<global::SylaZa.Contracts.Requests.ScopeSettingsDraft>? _ScopeSettingsDraft;
        private JsonTypeInfo<global::SylaZa.Contracts.Sessions.RenromexSession>? _RenromexSession;
        private JsonTypeInfo<global::SylaZa.Contracts.Sessions.RenromexTab>? _RenromexTab;
        private JsonTypeInfo<global::SylaZa.Contracts.Sessions.RenromexTabKind>? _RenromexTabKind;
        private JsonTypeInfo<global::Jalronor.Sdk.Desktop.Credentials.AwsCredentialSource>? _AwsCredentialSource;
        private JsonTypeInfo<global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthClientSettings>? _OAuthClientSettings;
        private JsonTypeInfo<global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthField>? _OAuthField;
        private JsonTypeInfo<global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthFlow>? _OAuthFlow;
        private JsonTypeInfo<global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthRedirectHost>? _OAuthRedirectHost;
        private JsonTypeInfo<global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthSecretPlacement>? _OAuthSecretPlacement;
        private JsonTypeInfo<global::Jalronor.Sdk.Desktop.Sessions.EditorSession<global::SylaZa.Contracts.Sessions.RenromexTab>>? _EditorSessionRenromexTab;
        // The collection entries exist because the drafts expose read-only dictionary and list
        // properties, and each element type needs its own metadata when those properties are read
        // or written.
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyDictionary<string, string>>? _IReadOnlyDictionaryStringString;
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Assertions.AssertionDraft>>? _IReadOnlyListAssertionDraft;
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Environments.VariableDraft>>? _IReadOnlyListVariableDraft;
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Extraction.ExtractionDraft>>? _IReadOnlyListExtractionDraft;
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.MultipartRow>>? _IReadOnlyListMultipartRow;
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.PathParameterValue>>? _IReadOnlyListPathParameterValue;
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::SylaZa.Contracts.Requests.RequestRow>>? _IReadOnlyListRequestRow;
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Jalronor.Sdk.Desktop.OAuth.Settings.OAuthField>>? _IReadOnlyListOAuthField;
        private JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::System.Guid>>? _IReadOnlyListGuid;
        private JsonTypeInfo<global::System.Guid>? _Guid;
        private JsonTypeInfo<global::System.Guid?>? _NullableGuid;
        private JsonTypeInfo<int>? _Int32;
        private JsonTypeInfo<int?>? _NullableInt32;
        private JsonTypeInfo<string>? _String;

        // Includes non-public members, so the reflection lookups in the attribute-provider
        // factories can find private constructors and properties as well as public ones.
        private const BindingFlags InstanceMemberBindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // The first read asks Options to resolve bool and stores the cast result; later reads
        // return the cached field. Two threads reading at once may each resolve it, and the last
        // write is kept.
        public JsonTypeInfo<bool> Boolean => _Boolean ??= (JsonTypeInfo<bool>)Options.GetTypeInfo(typeof(bool));

        // Builds the bool type info that is returned once Options resolves typeof(bool) through
        // this context.
        private JsonTypeInfo<bool> Create_Boolean(JsonSerializerOptions options)
        {
            // A type info returned by this helper is kept as it is; the built-in bool converter is
            // used only when the helper returns false.
            if (!TryGetTypeInfoForRuntimeCustomConverter<bool>(options, out JsonTypeInfo<bool> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<bool>(options, JsonMetadataServices.BooleanConverter);
            }

            // Marks this context as the resolver that produced the info, so Options can tell the
            // info belongs to this context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        // Same lazy pattern as Boolean; the cast holds because Options returns the info that
        // Create_AssertionComparison built for exactly this type.
        public JsonTypeInfo<global::SylaZa.Contracts.Assertions.AssertionComparison> AssertionComparison => _AssertionComparison ??= (JsonTypeInfo<global::SylaZa.Contracts.Assertions.AssertionComparison>)Options.GetTypeInfo(typeof(global::SylaZa.Contracts.Assertions.AssertionComparison));

        // Enum metadata: because UseStringEnumConverter is set, the fallback path writes
        // AssertionComparison by member name instead of by number.
        private JsonTypeInfo<global::SylaZa.Contracts.Assertions.AssertionComparison> Create_AssertionComparison(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::SylaZa.Contracts.Assertions.AssertionComparison>(options, out JsonTypeInfo<global::SylaZa.Contracts.Assertions.AssertionComparison> jsonTypeInfo))
            {
                // ExpandConverter takes the string-enum converter together with the options; the
                // true argument is passed through unchanged, and the result becomes the value
                // converter.
                JsonConverter? customConverter = ExpandConverter(typeof(global::SylaZa.Contracts.Assertions.AssertionComparison), new JsonStringEnumConverter<global::SylaZa.Contracts.Assertions.AssertionComparison>(), options, true);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::SylaZa.Contracts.Assertions.AssertionComparison>(options, customConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        // Object metadata for AssertionDraft, cached on first access in the same way as the value
        // types above.
        public JsonTypeInfo<global::SylaZa.Contracts.Assertions.AssertionDraft> AssertionDraft => _AssertionDraft ??= (JsonTypeInfo<global::SylaZa.Contracts.Assertions.AssertionDraft>)Options.GetTypeInfo(typeof(global::SylaZa.Contracts.Assertions.AssertionDraft));

        // AssertionDraft has only init-only members, so reading JSON goes through the
        // parameterized creator, while writing JSON goes through the getters or the serialize
        // handler.
        private JsonTypeInfo<global::SylaZa.Contracts.Assertions.AssertionDraft> Create_AssertionDraft(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::SylaZa.Contracts.Assertions.AssertionDraft>(options, out JsonTypeInfo<global::SylaZa.Contracts.Assertions.AssertionDraft> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::SylaZa.Contracts.Assertions.AssertionDraft>
                {
                    // ObjectCreator is null, so no empty instance is made and then filled. The
                    // deserializer instead collects the five values into args in the order given
                    // by AssertionDraftCtorParamInit and passes them to the object initializer,
                    // where args[0] is Enabled and args[4] is Expected.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::SylaZa.Contracts.Assertions.AssertionDraft() { Enabled = (bool)args[0], Subject = (global::SylaZa.Contracts.Assertions.AssertionSubject)args[1], Selector = (string)args[2], Comparison = (global::SylaZa.Contracts.Assertions.AssertionComparison)args[3], Expected = (string)args[4] },
                    PropertyMetadataInitializer = _ => AssertionDraftPropInit(options),
                    ConstructorParameterMetadataInitializer =  AssertionDraftCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Assertions.AssertionDraft).GetConstructor(InstanceMemberBindingFlags, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = AssertionDraftSerializeHandler
                };

                // CreateObjectInfo combines the creator, the lazy property and parameter
                // initializers and the fast serialize handler into one JsonTypeInfo.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::SylaZa.Contracts.Assertions.AssertionDraft>(options, objectInfo);
                // Resets number handling to the default, so this type adds no number-handling
                // setting of its own to its properties.
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        // Describes the five readable properties in the same order the serialize handler writes
        // them; the array length must match the number of entries filled below.
        private static JsonPropertyInfo[] AssertionDraftPropInit(JsonSerializerOptions options)
        {
            // Five slots, indexed 0 to 4, one for each member: Enabled, Subject, Selector,
            // Comparison and Expected.
            var properties = new JsonPropertyInfo[5];

            // The setter throws because the property is init-only. Values are assigned through the
            // parameterized creator instead, so this setter is never the path that fills a new
            // object.
            var info0 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Assertions.AssertionDraft),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Assertions.AssertionDraft)obj).Enabled,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Enabled",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Assertions.AssertionDraft).GetProperty("Enabled", InstanceMemberBindingFlags, binder: null, typeof(bool), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // CreatePropertyInfo binds the description to the options, so the Web naming policy
            // and any converters on the options apply to this property.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<bool>(options, info0);
            // Marked required: JSON that lacks enabled fails to deserialize instead of leaving the
            // default value false.
            properties[0].IsRequired = true;

            // Subject is an enum; with Converter set to null, the string-enum converter from its
            // own type info is used.
            var info1 = new JsonPropertyInfoValues<global::SylaZa.Contracts.Assertions.AssertionSubject>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Assertions.AssertionDraft),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Assertions.AssertionDraft)obj).Subject,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Subject",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Assertions.AssertionDraft).GetProperty("Subject", InstanceMemberBindingFlags, binder: null, typeof(global::SylaZa.Contracts.Assertions.AssertionSubject), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo<global::SylaZa.Contracts.Assertions.AssertionSubject>(options, info1);
            properties[1].IsRequired = true;

            // Selector is a non-nullable string, and the nullability flags set after it record
            // that.
            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Assertions.AssertionDraft),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Assertions.AssertionDraft)obj).Selector,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Selector",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Assertions.AssertionDraft).GetProperty("Selector", InstanceMemberBindingFlags, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // Required, like every AssertionDraft member, so each of the five names must appear in
            // the incoming JSON.
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[2].IsRequired = true;
            // These two flags record that Selector is declared non-nullable. They only reject a
            // JSON null when the options respect nullable annotations; otherwise a null is
            // accepted.
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            // Comparison follows the same enum pattern as Subject and is written as a string name.
            var info3 = new JsonPropertyInfoValues<global::SylaZa.Contracts.Assertions.AssertionComparison>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Assertions.AssertionDraft),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Assertions.AssertionDraft)obj).Comparison,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Comparison",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Assertions.AssertionDraft).GetProperty("Comparison", InstanceMemberBindingFlags, binder: null, typeof(global::SylaZa.Contracts.Assertions.AssertionComparison), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[3] = JsonMetadataServices.CreatePropertyInfo<global::SylaZa.Contracts.Assertions.AssertionComparison>(options, info3);
            properties[3].IsRequired = true;

            // Expected mirrors Selector: a required, non-nullable string.
            var info4 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Assertions.AssertionDraft),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Assertions.AssertionDraft)obj).Expected,
                Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Expected",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Assertions.AssertionDraft).GetProperty("Expected", InstanceMemberBindingFlags, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // The last slot filled; properties[4] completes the five-element array.
            properties[4] = JsonMetadataServices.CreatePropertyInfo<string>(options, info4);
            properties[4].IsRequired = true;
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;

            // The array order sets the property order for serialization that goes through metadata
            // rather than through the handler.
            return properties;
        }

        // Direct writer used for serialization, so the metadata path is skipped. For example, a
        // draft with Enabled true gives an object that begins with the enabled boolean and
        // continues with subject, selector, comparison and expected, in that order.
        private void AssertionDraftSerializeHandler(Utf8JsonWriter writer, global::SylaZa.Contracts.Assertions.AssertionDraft? value)
        {
            // A null draft becomes the JSON literal null instead of an object.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            // The property names come from the PropName_ fields, so they must agree with the names
            // the metadata path produces under the Web naming policy.
            writer.WriteStartObject();

            // A bool is written inline with WriteBoolean; no nested type info is needed.
            writer.WriteBoolean(PropName_enabled, value.Enabled);

            // An enum cannot be written inline here, so the name is written first and the value is
            // handed to the AssertionSubject type info, whose string-enum converter produces the
            // text.
            writer.WritePropertyName(PropName_subject);
            JsonSerializer.Serialize(writer, value.Subject, AssertionSubject);
            // WriteString writes the text value directly, after escaping it as JSON.
            writer.WriteString(PropName_selector, value.Selector);

            writer.WritePropertyName(PropName_comparison);
            JsonSerializer.Serialize(writer, value.Comparison, AssertionComparison);
            writer.WriteString(PropName_expected, value.Expected);

            // Closes the object opened at WriteStartObject; each path through the handler except
            // null writes one complete object.
            writer.WriteEndObject();
        }

        // Lists the creator arguments. Each Position must equal the index that
        // ObjectWithParameterizedConstructorCreator reads from args, or values would be assigned
        // to the wrong members.
        private static JsonParameterInfoValues[] AssertionDraftCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                // IsMemberInitializer marks these as init-only properties rather than real
                // constructor parameters. The Name is matched to the JSON property, and Web
                // defaults make that match case-insensitive, so enabled fills Enabled.
                Name = "Enabled",
                ParameterType = typeof(bool),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Subject",
                ParameterType = typeof(global::SylaZa.Contracts.Assertions.AssertionSubject),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Selector",
                ParameterType = typeof(string),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Comparison",
                ParameterType = typeof(global::SylaZa.Contracts.Assertions.AssertionComparison),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Expected",
                ParameterType = typeof(string),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        // Cached metadata for the AssertionSubject enum, used by the serialize handler above to
        // write Subject.
        public JsonTypeInfo<global::SylaZa.Contracts.Assertions.AssertionSubject> AssertionSubject => _AssertionSubject ??= (JsonTypeInfo<global::SylaZa.Contracts.Assertions.AssertionSubject>)Options.GetTypeInfo(typeof(global::SylaZa.Contracts.Assertions.AssertionSubject));

        private JsonTypeInfo<global::SylaZa.Contracts.Assertions.AssertionSubject> Create_AssertionSubject(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::SylaZa.Contracts.Assertions.AssertionSubject>(options, out JsonTypeInfo<global::SylaZa.Contracts.Assertions.AssertionSubject> jsonTypeInfo))
            {
                // Same enum fallback as AssertionComparison: a string-enum converter passed
                // through ExpandConverter.
                JsonConverter? customConverter = ExpandConverter(typeof(global::SylaZa.Contracts.Assertions.AssertionSubject), new JsonStringEnumConverter<global::SylaZa.Contracts.Assertions.AssertionSubject>(), options, true);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::SylaZa.Contracts.Assertions.AssertionSubject>(options, customConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        // Cached object metadata for VariableDraft, resolved on first access through Options.
        public JsonTypeInfo<global::SylaZa.Contracts.Environments.VariableDraft> VariableDraft => _VariableDraft ??= (JsonTypeInfo<global::SylaZa.Contracts.Environments.VariableDraft>)Options.GetTypeInfo(typeof(global::SylaZa.Contracts.Environments.VariableDraft));

        // Built in the same way as AssertionDraft: init-only members are filled through a
        // parameterized creator, and writing uses the getters or the handler.
        private JsonTypeInfo<global::SylaZa.Contracts.Environments.VariableDraft> Create_VariableDraft(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::SylaZa.Contracts.Environments.VariableDraft>(options, out JsonTypeInfo<global::SylaZa.Contracts.Environments.VariableDraft> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::SylaZa.Contracts.Environments.VariableDraft>
                {
                    // The args indices are Name 0, Value 1, Secret 2 and Description 3.
                    // VariableDraftCtorParamInit must list the same positions for the values to
                    // reach the right members.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::SylaZa.Contracts.Environments.VariableDraft() { Name = (string)args[0], Value = (string)args[1], Secret = (bool)args[2], Description = (string)args[3] },
                    PropertyMetadataInitializer = _ => VariableDraftPropInit(options),
                    ConstructorParameterMetadataInitializer =  VariableDraftCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Environments.VariableDraft).GetConstructor(InstanceMemberBindingFlags, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = VariableDraftSerializeHandler
                };

                // Combines the VariableDraft creator, property and parameter initializers,
                // constructor lookup and serialize handler into the type info.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::SylaZa.Contracts.Environments.VariableDraft>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            // Tags the result with this context, as every Create_ method does before returning.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
