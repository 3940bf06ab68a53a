using System.Text.Json;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Schemas;

namespace SylaZa.Application.Schemas;

/// <summary>
/// The body and the schema it is presumed to hold against.
/// </summary>
public sealed record ValidateBody(string Body, string Schema) : IQuery<IReadOnlyList<BodyDiagnostic>>;

/// <summary>
/// Holds the body against the schema and reports where it does not.
/// </summary>
internal sealed class ValidateBodyHandler(BodySchemas schemas) : IQueryHandler<ValidateBody, IReadOnlyList<BodyDiagnostic>>
{
    /// <summary>
    /// The most differences sent back at once.
    /// </summary>
    public const int MostDiagnostics = 200;

    private readonly BodySchemas _schemas = schemas ?? throw new ArgumentNullException(nameof(schemas));

    public Task<IReadOnlyList<BodyDiagnostic>> HandleAsync(ValidateBody query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(query.Body);
        ArgumentNullException.ThrowIfNull(query.Schema);
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(Validated(query.Body, query.Schema));
    }

    /// <summary>
    /// The body against the schema given for it – every break of the schema draws
    /// one diagnostic over the spot of the body it is about, ordered by where that
    /// spot sits, and only the first <see cref="MostDiagnostics"/> of them.
    /// </summary>
    private IReadOnlyList<BodyDiagnostic> Validated(string body, string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return [];
        }

        BodySchema schema = _schemas.Of(text);
        JsonPosition broke = schema.Break;
        if (broke is not null)
        {
            return [new BodyDiagnostic
            {
                Kind = BodyDiagnosticKind.SchemaNotJson,
                Message = "The schema is not JSON.",
                Start = broke,
                End = broke with { Column = broke.Column + 1 },
                InSchema = true
            }];
        }

        if (schema.Held.Unusable is { } unusable)
        {
            (JsonPosition start, JsonPosition end) = Marked(new JsonText(text), unusable.Location);
            return [new BodyDiagnostic
            {
                Kind = BodyDiagnosticKind.InvalidSchema,
                Message = unusable.Message,
                Start = start,
                End = end,
                InSchema = true
            }];
        }

        if (string.IsNullOrWhiteSpace(body)
            || RequestBodies.JsonError(body) is not null // the body's editor already marks that
            || schema.Root is not { } root)
        {
            return [];
        }

        using JsonDocument instance = Parsed(body);
        if (instance is null)
        {
            return [];
        }
        IReadOnlyList<SchemaFailure> failures = schema.Held.Evaluate(instance.RootElement);
        if (failures.Count == 0)
        {
            return [];
        }

        JsonText bodyText = new(body);
        IReadOnlyDictionary<string, (int Start, int End)> spans = bodyText.SpansOf(
            failures.Select(failure => failure.Location)
                .ToHashSet(StringComparer.Ordinal));
        return failures
            .Select(failure => (failure,
                span: spans.TryGetValue(failure.Location, out (int Start, int End) span)
                    ? span
                    : default))
            .OrderBy(each => each.span.Start)
            .ThenBy(each => each.span.End)
            .Take(MostDiagnostics)
            .Select(each => Diagnostic(each.failure, bodyText, each.span, instance.RootElement, root)).ToArray();
    }

    /// <summary>
    /// The body parsed – <c>null</c> where it is not JSON, which the body's own
    /// editor marks already.
    /// </summary>
    private static JsonDocument Parsed(string body)
    {
        try
        {
            return JsonDocument.Parse(body);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// The span the pointer marks in the schema, for a schema that cannot be used
    /// at all.
    /// </summary>
    private static (JsonPosition Start, JsonPosition End) Marked(JsonText text, string pointer)
    {
        HashSet<string> pointers = new(StringComparer.Ordinal)
        {
            pointer
        };
        (int Start, int End) start = text.SpansOf(pointers).TryGetValue(pointer, out (int Start, int End) span)
            ? span
            : (0, 0);
        return Marked(text, start);
    }

    /// <summary>
    /// The span as two positions, at least one character wide and kept to the line
    /// it starts on.
    /// </summary>
    private static (JsonPosition Start, JsonPosition End) Marked(JsonText text, (int Start, int End) span)
    {
        JsonPosition start = text.PositionOf(span.Start);
        JsonPosition end = text.PositionOf(Math.Max(span.End, Math.Min(span.Start + 1, text.Text.Length)));
        return end.Line != start.Line
            ? (start, start with { Column = start.Column + 1 })
            : (start, end);
    }

    /// <summary>
    /// One break, marked over its span, with the kind, subjects and received value
    /// read off it.
    /// </summary>
    private static BodyDiagnostic Diagnostic(SchemaFailure failure, JsonText text, (int Start, int End) span, JsonElement instance, JsonElement schema)
    {
        (JsonPosition start, JsonPosition end) = Marked(text, span);
        (BodyDiagnosticKind kind, IReadOnlyList<string> subjects, string received) = SchemaFailureKinds.Read(failure, instance, schema);
        return new BodyDiagnostic
        {
            Kind = kind,
            Message = failure.Message,
            Start = start,
            End = end,
            Subjects = subjects,
            Received = received
        };
    }
}
