namespace SylaZa.Infrastructure.History;

using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using SylaZa.Domain.Environments;
using SylaZa.Domain.History;
using SylaZa.Domain.Sending;
using SylaZa.Infrastructure.Collections;
using SylaZa.Infrastructure.Responses;
using SylaZa.Infrastructure.Storage;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Domain.Identifiers;

/// <summary>
/// Formats one entry of the history of sent requests. An entry is the request as it was sent, the
/// environment it went out in, and then exactly one outcome — the response that came back, or the
/// failure that explains its absence. The environment is captured as both an identifier and a name.
/// A failed entry keeps its cause flattened into one kind-tagged record.
/// </summary>
internal sealed class SentRequestJson : JsonConverter<SentRequest>
{
    /// <summary>The type info the serializer options are built with.</summary>
    public static JsonTypeInfo<SentRequest> TypeInfo { get; } =
        JsonMetadataServices.CreateValueInfo<SentRequest>(StoredJsonContext.Default.Options, new SentRequestJson());

    /// <summary>
    /// Reads the shared shape back into the sent request. An entry that does not populate is
    /// rejected — never read as a half built entry.
    /// </summary>
    /// <param name="reader">The reader.</param>
    /// <param name="typeToConvert">Unused.</param>
    /// <param name="options">Unused.</param>
    /// <returns>The sent request.</returns>
    public override SentRequest? Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        // A JSON null reads as no record and rejects, as does a record that does not populate, so
        // callers never see a null entry.
        SentRequestRecord body = global::System.Text.Json.JsonSerializer.Deserialize(
            ref reader,
            StoredJsonContext.Default.SentRequestRecord)
            ?? throw new JsonException("The send of the history does not read.");
        return ToDomain(body) ?? throw new JsonException("The send of the history does not read.");
    }

    /// <summary>Writes the shared shape.</summary>
    /// <param name="writer">The writer.</param>
    /// <param name="value">The sent request.</param>
    /// <param name="options">Unused.</param>
    public override void Write(Utf8JsonWriter writer, SentRequest value, JsonSerializerOptions options)
    {
        // The record is written through the generated context rather than the options passed in,
        // so the shape on disk does not depend on the caller's settings.
        global::System.Text.Json.JsonSerializer.Serialize(
            writer,
            RecordOf(value),
            StoredJsonContext.Default.SentRequestRecord);
    }

    /// <summary>The shared shape of the sent request, as it stands.</summary>
    /// <param name="sent">The sent request.</param>
    /// <returns>The shape of it.</returns>
    internal static SentRequestRecord RecordOf(SentRequest sent)
    {
        // Enum values are stored as lowerCamelCase names rather than numbers, so reordering an
        // enum does not change what stored entries mean.
        SentRequestRecord record = new()
        {
            Request = CollectionContentFile.RecordOf(sent.Request),
            EnvironmentId = sent.Environment?.ToCanonicalString(),
            EnvironmentName = sent.EnvironmentName,
            Response = sent.Response is { } response ? ResponseFiles.RecordOf(response) : null,
            Failure = sent.Failure is { } failure
                ? new FailureRecord
                {
                    Kind = CollectionContentFile.Camel(failure.Kind.ToString()),
                    Host = failure.Host,
                    Port = failure.Port,
                    Reason = failure.Reason,
                    After = failure.After,
                    Received = failure.Received,
                    Message = failure.Message,
                    RedirectLimit = failure.RedirectLimit,
                    ClientCertificateRefusal = failure.ClientCertificateRefusal is { } refusal
                        ? CollectionContentFile.Camel(refusal.ToString())
                        : null,
                    File = failure.File,
                    AuthorityRefusal = failure.AuthorityRefusal is { } authority
                        ? CollectionContentFile.Camel(authority.ToString())
                        : null,
                    RootUntrusted = failure.RootUntrusted,
                    AuthoritiesOnly = failure.AuthoritiesOnly
                }
                : null
        };
        return record;
    }

    /// <summary>The domain entry of the shape as it stands, or null when it does not populate.</summary>
    /// <param name="record">The record of it.</param>
    /// <returns>The domain entry, or null.</returns>
    internal static SentRequest? ToDomain(SentRequestRecord record)
    {
        // The request is required; without one that reads, the entry has no meaning and is
        // rejected.
        if (record.Request is not { } requestRecord
            || CollectionContentFile.Read(requestRecord, false) is not { } request)
        {
            return null;
        }

        EnvironmentId? environment = null;
        // A missing identifier means the request went out apart from any environment, but one that
        // is present and does not parse rejects the entry instead of being read as absent.
        if (record.EnvironmentId is { } carried)
        {
            if (!Identifier.TryParse(carried, out EnvironmentId parsed))
            {
                return null;
            }

            environment = parsed;
        }

        SentRequest sent = new()
        {
            Request = request,
            Environment = environment,
            EnvironmentName = record.EnvironmentName
        };
        // A response wins over a failure: when both are present the failure is ignored, and an
        // entry with neither is rejected below.
        if (record.Response is { } response)
        {
            // A response without an id, or one that does not read, rejects the whole entry rather
            // than dropping the response and falling back to the failure.
            return response.Id.HasValue && ResponseFiles.Read(response) is not null
                ? sent with { Response = ResponseFiles.ToDomain(response, []) }
                : null;
        }

        if (record.Failure is not { } failure || FailureOf(failure) is not { } cause)
        {
            return null;
        }

        return sent with { Failure = cause };
    }

    private static SendFailure? FailureOf(FailureRecord record)
    {
        // The kind is required and must name a known failure kind; everything else in the record
        // is optional and passed through as read.
        if (record.Kind is not { } kind || CollectionContentFile.Known<SendFailureKind>(kind) is not { } known)
        {
            return null;
        }

        TlsMaterialRefusal? refusal = null;
        // An unknown refusal name rejects the failure, so a value written by a newer enum is never
        // silently read as no refusal.
        if (record.ClientCertificateRefusal is { } carried)
        {
            if (CollectionContentFile.Known<TlsMaterialRefusal>(carried) is not { } read)
            {
                return null;
            }

            refusal = read;
        }

        TlsMaterialRefusal? authority = null;
        // Same rule as the client certificate refusal: absent stays null, unrecognised rejects.
        if (record.AuthorityRefusal is { } recognised)
        {
            if (CollectionContentFile.Known<TlsMaterialRefusal>(recognised) is not { } read)
            {
                return null;
            }

            authority = read;
        }

        // The booleans default to false when the JSON omits them, so older entries without these
        // fields still restore.
        return SendFailure.Restore(
            known,
            record.Host,
            record.Port,
            record.Reason,
            record.After,
            record.Message,
            record.RedirectLimit,
            refusal,
            record.File,
            authority,
            record.RootUntrusted,
            record.AuthoritiesOnly,
            record.Received);
    }
}
