/*
 * Converts assertions between the contract types the presentation layer uses and the domain types
 * the rules run on, field by field, and converts results and schema errors back to contract form.
 * Every enum mapping is a switch with a catch-all arm, so an unlisted value silently becomes a
 * default: Status for subjects and targets, Equals for comparisons and operators, Other for schema
 * kinds, and no reason for failures. The two directions are written separately, so a member added
 * on one side must be added to both switches to survive a round trip.
 */
using SylaZa.Contracts.Assertions;
using SylaZa.Contracts.Schemas;
using SylaZa.Domain.Assertions;

namespace SylaZa.Application.Assertions;

/// <summary>Maps assertions, and the evaluations lifted from them, between the contract and domain vocabularies.</summary>
internal static class AssertionTranslation
{
    /// <summary>
    /// Both list overloads materialize at once, so the result never re-reads the source sequence.
    /// </summary>
    public static IReadOnlyList<Assertion> ToDomain(IEnumerable<AssertionDraft> drafts) =>
        [.. drafts.Select(ToDomain)];

    public static IReadOnlyList<AssertionDraft> ToContract(IEnumerable<Assertion> assertions) =>
        [.. assertions.Select(ToContract)];

    /// <summary>
    /// Selector and Expected are copied untouched, so any surrounding whitespace reaches the
    /// domain, where evaluation trims the selector.
    /// </summary>
    public static Assertion ToDomain(AssertionDraft draft) => new()
    {
        Enabled = draft.Enabled, Target = ToDomain(draft.Subject), Selector = draft.Selector,
        Operator = ToDomain(draft.Comparison), Expected = draft.Expected
    };

    /// <summary>
    /// Converting a draft to the domain and back gives the same field values whenever its subject
    /// and comparison are named in both switches.
    /// </summary>
    public static AssertionDraft ToContract(Assertion assertion) => new()
    {
        Enabled = assertion.Enabled, Subject = ToContract(assertion.Target), Selector = assertion.Selector,
        Comparison = ToContract(assertion.Operator), Expected = assertion.Expected
    };

    /// <summary>
    /// The evaluated assertion is converted back alongside Passed, Actual and Message, which pass
    /// through unchanged; a failure kind not named below, or none at all, leaves Reason null, and
    /// an empty error list skips the per-error conversion.
    /// </summary>
    public static AssertionOutcome ToContract(AssertionResult result) => new()
    {
        Assertion = ToContract(result.Assertion), Passed = result.Passed, Actual = result.Actual,
        Reason = result.Failure switch
        {
            AssertionFailure.BodyNotJson => AssertionReason.BodyNotJson,
            AssertionFailure.InvalidJsonPath => AssertionReason.InvalidJsonPath,
            AssertionFailure.ExpectedNotNumber => AssertionReason.ExpectedNotNumber,
            AssertionFailure.InvalidSchema => AssertionReason.InvalidSchema,
            AssertionFailure.BodyNotXml => AssertionReason.BodyNotXml,
            AssertionFailure.InvalidXPath => AssertionReason.InvalidXPath,
            AssertionFailure.InvalidExpression => AssertionReason.InvalidExpression,
            AssertionFailure.ExpressionTimedOut => AssertionReason.ExpressionTimedOut,
            _ => null
        },
        SchemaErrors = result.SchemaErrors.Count == 0 ? [] : [.. result.SchemaErrors.Select(ToContract)],
        Message = result.Message
    };

    /// <summary>
    /// Full namespaces are needed because the contract and the domain each define a type named
    /// AssertionSchemaError; path, subjects, received value and message are copied as they are.
    /// </summary>
    public static Contracts.Assertions.AssertionSchemaError ToContract(Domain.Assertions.AssertionSchemaError error) => new()
    {
        Path = error.Path,
        // BodyDiagnosticKind mirrors SchemaErrorKind one to one, so the match is exhaustive by value.
        Kind = error.Kind switch
        {
            SchemaErrorKind.Required => BodyDiagnosticKind.Required,
            SchemaErrorKind.Type => BodyDiagnosticKind.Type,
            SchemaErrorKind.Format => BodyDiagnosticKind.Format,
            SchemaErrorKind.AdditionalProperty => BodyDiagnosticKind.AdditionalProperty,
            SchemaErrorKind.Enum => BodyDiagnosticKind.Enum,
            SchemaErrorKind.Minimum => BodyDiagnosticKind.Minimum,
            SchemaErrorKind.Maximum => BodyDiagnosticKind.Maximum,
            SchemaErrorKind.Bounds => BodyDiagnosticKind.Bounds,
            SchemaErrorKind.Pattern => BodyDiagnosticKind.Pattern,
            SchemaErrorKind.Const => BodyDiagnosticKind.Const,
            _ => BodyDiagnosticKind.Other
        },
        Subjects = error.Subjects, Received = error.Received, Message = error.Message
    };

    /// <summary>
    /// Duration has its own arm while Status is reached through the default, so any subject value
    /// outside the named members becomes Status rather than failing.
    /// </summary>
    public static AssertionTarget ToDomain(AssertionSubject subject) => subject switch
    {
        AssertionSubject.Header => AssertionTarget.Header,
        AssertionSubject.JsonBody => AssertionTarget.JsonBody,
        AssertionSubject.JsonSchema => AssertionTarget.JsonSchema,
        AssertionSubject.XmlBody => AssertionTarget.XmlBody,
        AssertionSubject.TextBody => AssertionTarget.TextBody,
        AssertionSubject.Duration => AssertionTarget.Duration,
        _ => AssertionTarget.Status
    };

    /// <summary>
    /// Equals has no arm of its own and is reached through the default, as is any undefined
    /// comparison value.
    /// </summary>
    public static AssertionOperator ToDomain(AssertionComparison comparison) => comparison switch
    {
        AssertionComparison.NotEquals => AssertionOperator.NotEquals,
        AssertionComparison.Contains => AssertionOperator.Contains,
        AssertionComparison.Exists => AssertionOperator.Exists,
        AssertionComparison.NotExists => AssertionOperator.NotExists,
        AssertionComparison.LessThan => AssertionOperator.LessThan,
        AssertionComparison.GreaterThan => AssertionOperator.GreaterThan,
        AssertionComparison.Matches => AssertionOperator.Matches,
        AssertionComparison.NotContains => AssertionOperator.NotContains,
        _ => AssertionOperator.Equals
    };

    /// <summary>
    /// This is the subject mapping in reverse, again with Status as the fallback.
    /// </summary>
    public static AssertionSubject ToContract(AssertionTarget target) => target switch
    {
        AssertionTarget.Header => AssertionSubject.Header,
        AssertionTarget.JsonBody => AssertionSubject.JsonBody,
        AssertionTarget.JsonSchema => AssertionSubject.JsonSchema,
        AssertionTarget.XmlBody => AssertionSubject.XmlBody,
        AssertionTarget.TextBody => AssertionSubject.TextBody,
        AssertionTarget.Duration => AssertionSubject.Duration,
        _ => AssertionSubject.Status
    };

    /// <summary>
    /// Any operator not named here becomes Equals; each arm must match the arm in the opposite
    /// direction.
    /// </summary>
    public static AssertionComparison ToContract(AssertionOperator @operator) => @operator switch
    {
        AssertionOperator.NotEquals => AssertionComparison.NotEquals,
        AssertionOperator.Contains => AssertionComparison.Contains,
        AssertionOperator.Exists => AssertionComparison.Exists,
        AssertionOperator.NotExists => AssertionComparison.NotExists,
        AssertionOperator.LessThan => AssertionComparison.LessThan,
        AssertionOperator.GreaterThan => AssertionComparison.GreaterThan,
        AssertionOperator.Matches => AssertionComparison.Matches,
        AssertionOperator.NotContains => AssertionComparison.NotContains,
        _ => AssertionComparison.Equals
    };
}
