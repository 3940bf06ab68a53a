using System.Text.Json;
using SylaZa.Application.GraphQl;
using SylaZa.Contracts.GraphQl;
using SylaZa.Contracts.Requests;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Sending;

/// <summary>
/// Asks the request's GraphQL endpoint for its schema: the draft's address, headers and auth, as
/// the collection resolves them, carry the standard introspection query instead of the draft's own
/// body. The schema that comes back is kept for the request, for the checks and suggestions to read.
/// </summary>
/// <remarks>
/// Nothing of an ordinary send happens around it: no scripts, assertions, extractions, history or
/// kept response.
/// </remarks>
internal sealed class IntrospectGraphQlSchemaHandler : ICommandHandler<IntrospectGraphQlSchema, IntrospectionAnswer>
{
    /// <summary>The standard GraphQL introspection query, with everything the schema reads.</summary>
    private const string Introspection = """
        query IntrospectionQuery {
          __schema {
            queryType { name }
            mutationType { name }
            subscriptionType { name }
            types { ...FullType }
            directives { name description locations args { ...InputValue } }
          }
        }
        fragment FullType on __Type {
          kind name description
          fields(includeDeprecated: true) { name description args { ...InputValue } type { ...TypeRef } isDeprecated deprecationReason }
          inputFields { ...InputValue }
          interfaces { ...TypeRef }
          enumValues(includeDeprecated: true) { name description isDeprecated deprecationReason }
          possibleTypes { ...TypeRef }
        }
        fragment InputValue on __InputValue { name description type { ...TypeRef } defaultValue }
        fragment TypeRef on __Type {
          kind name
          ofType { kind name ofType { kind name ofType { kind name ofType { kind name ofType { kind name ofType { kind name ofType { kind name } } } } } } }
        }
        """;

    private readonly OutgoingAssembly _assembly;
    private readonly IHttpSender _sender;
    private readonly GraphQlSchemas _schemas;
    private readonly TimeProvider _clock;

    public IntrospectGraphQlSchemaHandler(OutgoingAssembly assembly, IHttpSender sender, GraphQlSchemas schemas, TimeProvider clock)
    {
        _assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
        _sender = sender ?? throw new ArgumentNullException(nameof(sender));
        _schemas = schemas ?? throw new ArgumentNullException(nameof(schemas));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
    }

    public async Task<IntrospectionAnswer> HandleAsync(IntrospectGraphQlSchema command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        ArgumentNullException.ThrowIfNull(command.Draft);

        // Introspection is a POST of the query as a GraphQL body; the draft's own scripts and
        // checks belong to its sends, not to this one.
        var draft = command.Draft with
        {
            Method = RequestMethod.Post,
            Body = new BodyDraft { Type = BodyType.GraphQl, GraphQlQuery = Introspection },
            Assertions = [],
            Extractions = [],
            PreRequestScript = string.Empty,
            TestScript = string.Empty,
        };
        var assembled = await _assembly.AssembleAsync(draft, command.CollectionId, command.RequestId, false, null, null, null, null, cancellationToken).ConfigureAwait(false);
        if (assembled.Request is not { } outgoing)
        {
            return Refused(IntrospectionRefusalReason.NotSent);
        }

        var outcome = await _sender.SendAsync(outgoing, cancellationToken).ConfigureAwait(false);
        if (outcome.Response is not { } response)
        {
            // A file body is never sent here, so no answer means the exchange itself failed.
            return Refused(IntrospectionRefusalReason.Failed, outcome.Failure?.Message ?? outcome.Failure?.Reason);
        }

        var status = response.StatusCode is >= 200 and < 300 ? (int?)null : response.StatusCode;
        JsonDocument document;
        try
        {
            document = JsonDocument.Parse(response.Body);
        }
        catch (JsonException)
        {
            return Refused(IntrospectionRefusalReason.NoSchema, null, status, response.ReasonPhrase);
        }

        using (document)
        {
            var root = document.RootElement;
            var found = root.ValueKind == JsonValueKind.Object
                && root.TryGetProperty("data", out var data)
                && data.ValueKind == JsonValueKind.Object
                && data.TryGetProperty("__schema", out var introspected)
                    ? introspected
                    : default;
            if (found.ValueKind != JsonValueKind.Object || Domain.GraphQl.GraphQlSchema.FromIntrospection(found) is not { } schema)
            {
                // The server's own words, when it answered with a GraphQL errors envelope.
                return Refused(IntrospectionRefusalReason.NoSchema, ErrorOf(root), status, response.ReasonPhrase);
            }

            // The __schema object is what is kept, the same shape the kept schemas are read from.
            var stored = new StoredGraphQlSchema { Introspection = found.GetRawText(), FetchedAt = _clock.GetUtcNow() };
            await _schemas.KeepAsync(new SavedProjectId(command.CollectionId), new RequestId(command.RequestId), stored, schema, cancellationToken).ConfigureAwait(false);
            return new IntrospectionAnswer { Schema = GraphQlTranslation.Summary(new KeptSchema(stored.FetchedAt, schema)) };
        }
    }

    /// <summary>The message of the first error a GraphQL errors envelope reports, if any.</summary>
    private static string? ErrorOf(JsonElement root) =>
        root.ValueKind == JsonValueKind.Object
        && root.TryGetProperty("errors", out var errors)
        && errors.ValueKind == JsonValueKind.Array
        && errors.EnumerateArray().FirstOrDefault() is { ValueKind: JsonValueKind.Object } error
        && error.TryGetProperty("message", out var message)
        && message.ValueKind == JsonValueKind.String
            ? message.GetString()
            : null;

    private static IntrospectionAnswer Refused(IntrospectionRefusalReason reason, string? message = null, int? status = null, string? phrase = null) => new()
    {
        Refusal = new IntrospectionRefusal
        {
            Reason = reason,
            Message = message,
            StatusCode = status,
            ReasonPhrase = status is null ? null : phrase,
        },
    };
}
