/*
 * Runs a response's enabled, valid assertions and returns one result each, routing by target to
 * header, JSON path, JSON schema, XPath, text or numeric checks. The body is parsed as JSON and
 * decoded as text lazily, at most once per call, and only when an assertion needs it. Schema
 * failures are mapped to JSON paths and diagnostic kinds, and a required failure naming several
 * properties is split into one error per property.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

using SylaZa.Application.Requests;
using SylaZa.Application.Schemas;
using SylaZa.Contracts.Schemas;
using SylaZa.Domain.Assertions;
using SylaZa.Domain.Sending;

namespace SylaZa.Application.Assertions;

internal sealed class AssertionEvaluation(IJsonPathReader reader, IXPathReader xml, IJsonSchemaValidator schemas)
{
    /// <summary>
    /// Disabled or invalid assertions are dropped rather than reported, so the returned list can be
    /// shorter than the input.
    /// </summary>
    public IReadOnlyList<AssertionResult> Evaluate(IEnumerable<Assertion> assertions, ReceivedResponse response)
    {
        // A response checked only by header or status assertions never has its body parsed.
        var body = new Lazy<(bool Json, JsonNode? Document)>(() => Read(response.Body));
        // Stripping a leading byte-order mark lets the text, XML and schema checks start at the
        // first real character.
        var text = new Lazy<string>(() => Encoding.UTF8.GetString(response.Body.Span).TrimStart('\uFEFF'));
        return [.. assertions.Where(assertion => assertion.Enabled && assertion.IsValid).Select(assertion => assertion.Target switch
        {
            AssertionTarget.Header => AssertionCheck.Header(assertion, response.Headers),
            AssertionTarget.JsonBody => OfTheBody(assertion, body.Value),
            AssertionTarget.JsonSchema => OfTheSchema(assertion, body.Value.Json, text),
            AssertionTarget.XmlBody => OfTheXml(assertion, text.Value),
            AssertionTarget.TextBody => AssertionCheck.Text(assertion, text.Value),
            _ => AssertionCheck.Numeric(assertion, response)
        })];
    }

    private AssertionResult OfTheBody(Assertion assertion, (bool Json, JsonNode? Document) body)
    {
        if (!body.Json)
            return AssertionResult.Unevaluated(assertion, AssertionFailure.BodyNotJson);
        // This runs only on parsed JSON; the selector is trimmed first, and a path the reader
        // rejects yields InvalidJsonPath.
        if (!reader.TrySelect(body.Document, assertion.Selector.Trim(), out var values))
            return AssertionResult.Unevaluated(assertion, AssertionFailure.InvalidJsonPath);
        return AssertionCheck.Json(assertion, values);
    }

    private AssertionResult OfTheXml(Assertion assertion, string text)
    {
        var selection = xml.Select(text, assertion.Selector.Trim());
        // A body that is not XML is reported ahead of any XPath error, and an XPath error's text
        // becomes the result's message.
        return !selection.Xml
            ? AssertionResult.Unevaluated(assertion, AssertionFailure.BodyNotXml)
            : selection.Error is { } message
                ? AssertionResult.Unevaluated(assertion, AssertionFailure.InvalidXPath) with { Message = message }
                : AssertionCheck.Xml(assertion, selection.Values);
    }

    private AssertionResult OfTheSchema(Assertion assertion, bool json, Lazy<string> text)
    {
        var expected = assertion.Expected;
        // The schema is judged before the body, so a blank or non-JSON schema yields InvalidSchema
        // whatever the response holds.
        if (string.IsNullOrWhiteSpace(expected) || RequestBodies.JsonError(expected) is not null)
            return AssertionResult.Unevaluated(assertion, AssertionFailure.InvalidSchema);
        var failure = schemas.Inspect(expected);
        if (failure is not null)
            return AssertionResult.Unevaluated(assertion, AssertionFailure.InvalidSchema) with { Message = failure.Message };
        // The check evaluates JSON bodies against the JSON schema.
        if (!json)
            return AssertionResult.Unevaluated(assertion, AssertionFailure.BodyNotJson);
        // A passing body returns at once, with no further parsing.
        IReadOnlyList<SchemaFailure> failures = schemas.Evaluate(text.Value, expected);
        if (failures.Count == 0)
            return AssertionCheck.Schema(assertion, []);
        // Failure locations are resolved against these two documents, and the collection
        // expression materializes every error before the using declarations dispose them.
        using var instance = JsonDocument.Parse(text.Value);
        using var held = JsonDocument.Parse(expected);
        return AssertionCheck.Schema(assertion, [.. failures.SelectMany(failure => ErrorsOf(failure, instance.RootElement, held.RootElement))]);
    }

    private static IEnumerable<AssertionSchemaError> ErrorsOf(SchemaFailure failure, JsonElement instance, JsonElement schema)
    {
        var (kind, subjects, received) = SchemaFailureKinds.Read(failure, instance, schema);
        var error = new AssertionSchemaError
        {
            Path = JsonPointers.ToJsonPath(instance, failure.Location),
            Kind = KindOf(kind), Subjects = subjects, Received = received, Message = failure.Message
        };
        // A Required failure naming properties a and b becomes two errors that differ only in
        // Subjects, [a] and [b]; other kinds stay a single error.
        return kind is not BodyDiagnosticKind.Required || subjects.Count <= 1
            ? [error]
            : subjects.Select(missing => error with { Subjects = [missing] });
    }

    /// <remarks>BodyDiagnosticKind is contracts' 1:1 mirror of SchemaErrorKind, so every member maps by value.</remarks>
    private static SchemaErrorKind KindOf(BodyDiagnosticKind kind) => kind switch
    {
        BodyDiagnosticKind.Required => SchemaErrorKind.Required,
        BodyDiagnosticKind.Type => SchemaErrorKind.Type,
        BodyDiagnosticKind.Format => SchemaErrorKind.Format,
        BodyDiagnosticKind.AdditionalProperty => SchemaErrorKind.AdditionalProperty,
        BodyDiagnosticKind.Enum => SchemaErrorKind.Enum,
        BodyDiagnosticKind.Minimum => SchemaErrorKind.Minimum,
        BodyDiagnosticKind.Maximum => SchemaErrorKind.Maximum,
        BodyDiagnosticKind.Bounds => SchemaErrorKind.Bounds,
        BodyDiagnosticKind.Pattern => SchemaErrorKind.Pattern,
        BodyDiagnosticKind.Const => SchemaErrorKind.Const,
        _ => SchemaErrorKind.Other
    };

    /// <summary>
    /// Any JsonException, including one for an empty body, gives (false, null); a body that is the
    /// literal null gives (true, null).
    /// </summary>
    internal static (bool Json, JsonNode? Document) Read(ReadOnlyMemory<byte> bytes)
    {
        try
        {
            using var stream = new MemoryStream(bytes.ToArray(), false);
            return (true, JsonNode.Parse(stream));
        }
        catch (JsonException)
        {
            return (false, null);
        }
    }
}
