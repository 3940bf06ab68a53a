/*
 * Supplies System.Text.Json metadata and direct writers for part of the scheduled run report
 * object graph: the send answer and variable refusal objects, plus three enums and two of their
 * nullable forms. Each public property resolves a JsonTypeInfo through Options.GetTypeInfo once
 * and caches it in a backing field. Each Create_ method builds that metadata unless
 * TryGetTypeInfoForRuntimeCustomConverter already yields one, then stamps this context as its
 * origin. The SerializeHandler methods write objects straight to a Utf8JsonWriter and call each
 * other for nested members. The ctor-param tables and creator delegates describe how
 * deserialization collects values before building each init-only object.
 */
#pragma warning disable

using SylaZa.Contracts.Runs;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace SylaZa.Infrastructure.Runs
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "10.0.15.3008")]
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(global::System.Text.Json.JsonSerializerDefaults.Web, WriteIndented = true, UseStringEnumConverter = true)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::SylaZa.Contracts.Runs.ScheduledRunReport))]
    internal sealed partial class ScheduledRunReportJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Writes a SendAnswer as one JSON object with all 17 members in a fixed order, and no
        /// member is skipped for being null or false. Object-typed members go to their own
        /// handlers, each of which writes null for a null value, so an answer with only Failure set
        /// still emits every other property with null or false values.
        /// </summary>
        private void SendAnswerSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::SylaZa.Contracts.Sending.SendAnswer? value)
        {
            // A null answer becomes the JSON null literal rather than an empty object, and nothing
            // else is written for it.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            // The property order below is the order of the JSON output and also follows the
            // positions 0 to 16 in SendAnswerCtorParamInit, so a member added to one place needs
            // adding to both.
            writer.WriteStartObject();
            writer.WritePropertyName(PropName_response);
            // The property name is written first and the nested handler then writes the value,
            // which is either an object or null; both handlers must write exactly one JSON value
            // or the writer's object state breaks.
            this.ReceivedAnswerSerializeHandler(writer, value.Response);
            writer.WritePropertyName(PropName_failure);
            this.FailedAnswerSerializeHandler(writer, value.Failure);
            writer.WritePropertyName(PropName_refusal);
            // Refusal is a nullable enum, so it goes through the general serializer with the
            // NullableAddressRefusal metadata instead of a direct handler; an empty value comes
            // out as null.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Refusal, NullableAddressRefusal);
            // Booleans are written as name and value in one call, because they cannot be null and
            // always produce true or false.
            writer.WriteBoolean(PropName_invalidMethod, value.InvalidMethod);
            // Utf8JsonWriter.WriteString writes the null literal when the string is null, so this
            // member is always present in the output.
            writer.WriteString(PropName_invalidHeaderName, value.InvalidHeaderName);
            writer.WriteBoolean(PropName_bodyTooLarge, value.BodyTooLarge);
            writer.WriteBoolean(PropName_invalidBasicUser, value.InvalidBasicUser);
            writer.WriteBoolean(PropName_invalidApiKeyName, value.InvalidApiKeyName);
            writer.WriteBoolean(PropName_secretRefused, value.SecretRefused);
            // AwsRefused, OAuthRefused, Variables, File, InvalidGraphQlVariables and Script all
            // follow the same name-then-handler pattern; VariableRefusalSerializeHandler further
            // down this file is the one for Variables.
            writer.WritePropertyName(PropName_awsRefused);
            this.AwsRefusalSerializeHandler(writer, value.AwsRefused);
            writer.WritePropertyName(PropName_oAuthRefused);
            this.OAuthTokenRefusalSerializeHandler(writer, value.OAuthRefused);
            writer.WritePropertyName(PropName_variables);
            this.VariableRefusalSerializeHandler(writer, value.Variables);
            writer.WriteString(PropName_emptyPathParameter, value.EmptyPathParameter);
            writer.WritePropertyName(PropName_file);
            this.FileRefusalSerializeHandler(writer, value.File);
            writer.WritePropertyName(PropName_invalidGraphQlVariables);
            this.JsonPositionSerializeHandler(writer, value.InvalidGraphQlVariables);
            writer.WritePropertyName(PropName_script);
            this.ScriptRefusalSerializeHandler(writer, value.Script);
            // VariablesChanged is the last member and must stay just before WriteEndObject so the
            // object is closed after all 17 properties.
            writer.WriteBoolean(PropName_variablesChanged, value.VariablesChanged);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Describes the 17 SendAnswer members for deserialization; every entry is marked as a
        /// member initializer, meaning each value is applied through an object initializer, not a
        /// real constructor argument. Position is the index into the argument array that the
        /// creator delegate reads, so positions must stay unique and match the delegate's casts.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] SendAnswerCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // Reference-typed and nullable-enum members are marked nullable here, while the
                // five booleans plus VariablesChanged are not, since a bool slot cannot hold null.
                Name = "Response",
                ParameterType = typeof(global::SylaZa.Contracts.Sending.ReceivedAnswer),
                Position = 0,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Failure",
                ParameterType = typeof(global::SylaZa.Contracts.Sending.FailedAnswer),
                Position = 1,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Refusal",
                ParameterType = typeof(global::System.Nullable<global::SylaZa.Contracts.Sending.AddressRefusal>),
                Position = 2,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "InvalidMethod",
                ParameterType = typeof(bool),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "InvalidHeaderName",
                ParameterType = typeof(string),
                Position = 4,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "BodyTooLarge",
                ParameterType = typeof(bool),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "InvalidBasicUser",
                ParameterType = typeof(bool),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "InvalidApiKeyName",
                ParameterType = typeof(bool),
                Position = 7,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "SecretRefused",
                ParameterType = typeof(bool),
                Position = 8,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "AwsRefused",
                ParameterType = typeof(global::SylaZa.Contracts.Sending.AwsRefusal),
                Position = 9,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "OAuthRefused",
                ParameterType = typeof(global::SylaZa.Contracts.Sending.OAuthTokenRefusal),
                Position = 10,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Variables",
                ParameterType = typeof(global::SylaZa.Contracts.Sending.VariableRefusal),
                Position = 11,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "EmptyPathParameter",
                ParameterType = typeof(string),
                Position = 12,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "File",
                ParameterType = typeof(global::SylaZa.Contracts.Sending.FileRefusal),
                Position = 13,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "InvalidGraphQlVariables",
                ParameterType = typeof(global::SylaZa.Contracts.Requests.JsonPosition),
                Position = 14,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Script",
                ParameterType = typeof(global::SylaZa.Contracts.Scripts.ScriptRefusal),
                Position = 15,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "VariablesChanged",
                ParameterType = typeof(bool),
                Position = 16,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// The serialization metadata for <see cref="global::SylaZa.Contracts.Sending.SendFailureReason"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Sending.SendFailureReason> SendFailureReason
        {
            // The first access asks the options for metadata and stores it; later accesses reuse
            // the stored instance, and the cast narrows the untyped result to the enum's typed
            // metadata.
            get => _SendFailureReason ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Sending.SendFailureReason>)Options.GetTypeInfo(typeof(global::SylaZa.Contracts.Sending.SendFailureReason));
        }

        /// <summary>
        /// Builds metadata for SendFailureReason as a plain value type, so the enum is handled by a
        /// converter rather than by per-property metadata.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Sending.SendFailureReason> Create_SendFailureReason(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When the helper produces metadata, it is used as it is and the string-enum converter
            // below is never built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::SylaZa.Contracts.Sending.SendFailureReason>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Sending.SendFailureReason> jsonTypeInfo))
            {
                // The enum is written and read as its member name, not its number, because of the
                // string-enum converter; it is passed through ExpandConverter with the options
                // before use.
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::SylaZa.Contracts.Sending.SendFailureReason),
                    new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::SylaZa.Contracts.Sending.SendFailureReason>(), options, true);

                // CreateValueInfo pairs the converter with the options, producing metadata that
                // has no properties of its own.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::SylaZa.Contracts.Sending.SendFailureReason>(options, converter);
            }
            // Marks this context as the resolver that produced the metadata, on both the
            // custom-converter and built paths.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// The serialization metadata for <see cref="global::SylaZa.Contracts.Sending.VariableRefusal"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Sending.VariableRefusal> VariableRefusal
        {
            // Same lazy caching as the other metadata properties, here for VariableRefusal; the
            // first call goes through Options, so the result shares that options instance's
            // settings.
            get => _VariableRefusal ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Sending.VariableRefusal>)Options.GetTypeInfo(typeof(global::SylaZa.Contracts.Sending.VariableRefusal));
        }

        /// <summary>
        /// Builds object metadata for VariableRefusal that links the property table, the
        /// constructor-parameter table, the creator delegate and the direct writer below.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Sending.VariableRefusal> Create_VariableRefusal(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Only when the helper yields no metadata is the object description built from the
            // parts below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::SylaZa.Contracts.Sending.VariableRefusal>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SylaZa.Contracts.Sending.VariableRefusal> jsonTypeInfo))
            {
                // ObjectCreator is null, so no empty instance is made; deserialization reads all
                // values first, then builds the object in one step through the parameterized
                // creator.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::SylaZa.Contracts.Sending.VariableRefusal> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::SylaZa.Contracts.Sending.VariableRefusal()
                    {
                        // The args indices 0 to 4 line up with Position in
                        // VariableRefusalCtorParamInit; a mismatch would cast a value to the wrong
                        // type and throw InvalidCastException while reading.
                        Environment = (string)args[0],
                        Names = (global::System.Collections.Generic.IReadOnlyList<string>)args[1],
                        EnvironmentNames = (global::System.Collections.Generic.IReadOnlyList<string>)args[2],
                        DynamicNames = (global::System.Collections.Generic.IReadOnlyList<string>)args[3],
                        SecretRefused = (bool)args[4]
                    },
                    PropertyMetadataInitializer = _ => VariableRefusalPropInit(options),
                    ConstructorParameterMetadataInitializer = VariableRefusalCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Sending.VariableRefusal).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = VariableRefusalSerializeHandler
                };

                // The finished metadata uses VariableRefusalPropInit for properties and
                // VariableRefusalSerializeHandler as the direct write path.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::SylaZa.Contracts.Sending.VariableRefusal>(options, objectInfo);
                // A null NumberHandling on the type leaves number handling to the options, which
                // under the web defaults allows reading numbers from strings.
                jsonTypeInfo.NumberHandling = null;
            }
            // Set after creation so that metadata from either branch reports this context as its
            // origin.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Builds the five property descriptions for VariableRefusal in the same order as the
        /// writer and the constructor table; each getter casts the boxed object back to
        /// VariableRefusal.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] VariableRefusalPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The array size 5 must match the number of entries filled below, or an index will be
            // out of range or left null.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[5];

            // Environment is a nullable string with no extra flags, so a missing or null JSON
            // value simply leaves it null.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Sending.VariableRefusal),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Sending.VariableRefusal)obj).Environment,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Environment",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Sending.VariableRefusal).GetProperty("Environment", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            // Every setter in this table throws, because the properties are init-only; values
            // reach the object through the creator delegate, not these setters.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<string>> info1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Sending.VariableRefusal),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Sending.VariableRefusal)obj).Names,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Names",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Sending.VariableRefusal).GetProperty("Names", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.IReadOnlyList<string>), global::System.Array.Empty<global::System.Type>(), null),
            };

            // Names is the only property in this table marked as required.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            // Reading a JSON object without a Names property fails with a JsonException, even
            // though the other list properties may be absent.
            properties[1].IsRequired = true;
            // The non-nullable flags on Names, EnvironmentNames and DynamicNames take effect only
            // when the options respect nullable annotations; then a null list is refused on read
            // and on write.
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<string>?> info2 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Sending.VariableRefusal),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Sending.VariableRefusal)obj).EnvironmentNames,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "EnvironmentNames",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Sending.VariableRefusal).GetProperty("EnvironmentNames", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.IReadOnlyList<string>), global::System.Array.Empty<global::System.Type>(), null),
            };

            // EnvironmentNames is optional, unlike Names, but still marked as not accepting null
            // when that checking is on.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            // The getter flag covers writing and the setter flag covers reading, so both
            // directions treat a null list the same way.
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<string>?> info3 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Sending.VariableRefusal),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Sending.VariableRefusal)obj).DynamicNames,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DynamicNames",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Sending.VariableRefusal).GetProperty("DynamicNames", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.IReadOnlyList<string>), global::System.Array.Empty<global::System.Type>(), null),
            };

            // DynamicNames has the same rules as EnvironmentNames: optional, but null-checked when
            // annotation checking is enabled.
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool> info4 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::SylaZa.Contracts.Sending.VariableRefusal),
                Converter = null,
                Getter = static obj => ((global::SylaZa.Contracts.Sending.VariableRefusal)obj).SecretRefused,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SecretRefused",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::SylaZa.Contracts.Sending.VariableRefusal).GetProperty("SecretRefused", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };

            // SecretRefused is a plain boolean with no extra flags; when it is missing on read it
            // takes the default false from the creator argument.
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);

            // The array order here is the property order that metadata-based serialization uses
            // when the direct writer is not used.
            return properties;
        }

        /// <summary>
        /// Writes a VariableRefusal as an object with five members in the same order as the
        /// property table, and passes the three name lists to the shared list writer.
        /// </summary>
        private void VariableRefusalSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::SylaZa.Contracts.Sending.VariableRefusal? value)
        {
            // A null refusal is written as the JSON null literal, which is how
            // SendAnswerSerializeHandler gets null for an unset Variables member.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            // Environment is written with WriteString, so a null environment becomes a null value,
            // not a missing property.
            writer.WriteStartObject();
            writer.WriteString(PropName_environment, value.Environment);
            writer.WritePropertyName(PropName_names);
            // All three lists use the same IReadOnlyList<string> handler, so they come out in
            // identical form, for example Names holding "a" and "b" becomes a two-element string
            // array.
            this.IReadOnlyListStringSerializeHandler(writer, value.Names);
            writer.WritePropertyName(PropName_environmentNames);
            this.IReadOnlyListStringSerializeHandler(writer, value.EnvironmentNames);
            writer.WritePropertyName(PropName_dynamicNames);
            this.IReadOnlyListStringSerializeHandler(writer, value.DynamicNames);
            // This reuses the same encoded property name as the SendAnswer writer, so changing
            // that shared name changes it in both objects.
            writer.WriteBoolean(PropName_secretRefused, value.SecretRefused);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Lists the five VariableRefusal members as initializer slots; Position gives the index in
        /// the argument array that the creator delegate reads in Create_VariableRefusal.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] VariableRefusalCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // Only Environment is nullable; the three lists and the boolean are marked
                // non-nullable, which matches the property flags set in VariableRefusalPropInit.
                Name = "Environment",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = true,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Names",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<string>),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "EnvironmentNames",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<string>),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "DynamicNames",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<string>),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "SecretRefused",
                ParameterType = typeof(bool),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// The serialization metadata for <see cref="global::Jalronor.Sdk.Desktop.Connections.Tls.TlsMaterialRefusal"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Jalronor.Sdk.Desktop.Connections.Tls.TlsMaterialRefusal> TlsMaterialRefusal
        {
            // Lazily resolves and caches metadata for the TLS material refusal enum through
            // Options.
            get => _TlsMaterialRefusal ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Jalronor.Sdk.Desktop.Connections.Tls.TlsMaterialRefusal>)Options.GetTypeInfo(typeof(global::Jalronor.Sdk.Desktop.Connections.Tls.TlsMaterialRefusal));
        }

        /// <summary>
        /// Builds value metadata for the TLS material refusal enum in the same way as
        /// SendFailureReason, so it is also written as its member name.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Jalronor.Sdk.Desktop.Connections.Tls.TlsMaterialRefusal> Create_TlsMaterialRefusal(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Jalronor.Sdk.Desktop.Connections.Tls.TlsMaterialRefusal>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Jalronor.Sdk.Desktop.Connections.Tls.TlsMaterialRefusal> jsonTypeInfo))
            {
                // The string-enum converter for this enum is passed through ExpandConverter with
                // the options before being used.
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::Jalronor.Sdk.Desktop.Connections.Tls.TlsMaterialRefusal),
                    new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::Jalronor.Sdk.Desktop.Connections.Tls.TlsMaterialRefusal>(), options, true);

                // The resulting metadata has no property list; the converter alone decides how the
                // enum is read and written.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Jalronor.Sdk.Desktop.Connections.Tls.TlsMaterialRefusal>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// The serialization metadata for <see cref="global::System.Nullable{T}"/> of <see cref="global::Jalronor.Sdk.Desktop.Connections.Tls.TlsMaterialRefusal"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<global::Jalronor.Sdk.Desktop.Connections.Tls.TlsMaterialRefusal>> NullableTlsMaterialRefusal
        {
            // Caches metadata for the nullable form of the TLS enum as a separate entry from the
            // plain enum's metadata.
            get => _NullableTlsMaterialRefusal ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<global::Jalronor.Sdk.Desktop.Connections.Tls.TlsMaterialRefusal>>)Options.GetTypeInfo(typeof(global::System.Nullable<global::Jalronor.Sdk.Desktop.Connections.Tls.TlsMaterialRefusal>));
        }

        /// <summary>
        /// Nullable enum metadata is built by wrapping the underlying enum's converter, so the two
        /// forms share one text format.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<global::Jalronor.Sdk.Desktop.Connections.Tls.TlsMaterialRefusal>> Create_NullableTlsMaterialRefusal(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Nullable<global::Jalronor.Sdk.Desktop.Connections.Tls.TlsMaterialRefusal>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<global::Jalronor.Sdk.Desktop.Connections.Tls.TlsMaterialRefusal>> jsonTypeInfo))
            {
                // GetNullableConverter takes the enum's converter from the options and wraps it,
                // so a value with no content is written as null and any other value goes to the
                // string-enum converter.
                global::System.Text.Json.Serialization.JsonConverter converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<global::Jalronor.Sdk.Desktop.Connections.Tls.TlsMaterialRefusal>(options);

                // The wrapped converter becomes value metadata for the nullable type, with no
                // properties of its own.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Nullable<global::Jalronor.Sdk.Desktop.Connections.Tls.TlsMaterialRefusal>>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// The serialization metadata for <see cref="global::Jalronor.Sdk.Desktop.Records.RecordFileFault"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Jalronor.Sdk.Desktop.Records.RecordFileFault> RecordFileFault
        {
            // Lazily resolves and caches metadata for the record file fault enum.
            get => _RecordFileFault ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Jalronor.Sdk.Desktop.Records.RecordFileFault>)Options.GetTypeInfo(typeof(global::Jalronor.Sdk.Desktop.Records.RecordFileFault));
        }

        /// <summary>
        /// Follows the same pattern as the other enums: unless the helper yields metadata, a
        /// string-enum converter is built and used.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Jalronor.Sdk.Desktop.Records.RecordFileFault> Create_RecordFileFault(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Jalronor.Sdk.Desktop.Records.RecordFileFault>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Jalronor.Sdk.Desktop.Records.RecordFileFault> jsonTypeInfo))
            {
                // The record file fault enum is read and written by member name through its own
                // string-enum converter.
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::Jalronor.Sdk.Desktop.Records.RecordFileFault),
                    new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::Jalronor.Sdk.Desktop.Records.RecordFileFault>(), options, true);

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Jalronor.Sdk.Desktop.Records.RecordFileFault>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// The serialization metadata for <see cref="global::System.Nullable{T}"/> of <see cref="global::Jalronor.Sdk.Desktop.Records.RecordFileFault"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<global::Jalronor.Sdk.Desktop.Records.RecordFileFault>> NullableRecordFileFault
        {
            // Caches the nullable record file fault metadata apart from the plain enum's entry.
            get => _NullableRecordFileFault ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<global::Jalronor.Sdk.Desktop.Records.RecordFileFault>>)Options.GetTypeInfo(typeof(global::System.Nullable<global::Jalronor.Sdk.Desktop.Records.RecordFileFault>));
        }

        /// <summary>
        /// Builds nullable metadata by wrapping the record file fault enum's converter, in the same
        /// way as the nullable TLS enum.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<global::Jalronor.Sdk.Desktop.Records.RecordFileFault>> Create_NullableRecordFileFault(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Nullable<global::Jalronor.Sdk.Desktop.Records.RecordFileFault>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<global::Jalronor.Sdk.Desktop.Records.RecordFileFault>> jsonTypeInfo))
            {
                // The wrapper writes null when there is no value and otherwise hands the value to
                // the underlying enum's converter taken from the options.
                global::System.Text.Json.Serialization.JsonConverter converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<global::Jalronor.Sdk.Desktop.Records.RecordFileFault>(options);

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Nullable<global::Jalronor.Sdk.Desktop.Records.RecordFileFault>>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
