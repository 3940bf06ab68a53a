using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using SylaZa.Domain.Extraction;
using SylaZa.Domain.Sending;

namespace SylaZa.Domain.Assertions;

// The pure part of testing a response: these methods return what a check decided. The culture here is the invariant.
/// <summary>Decides an assertion's outcome from what was received.</summary>
public static class AssertionCheck
{
    /// <summary>At most this many schema errors one result holds.</summary>
    public const int MostSchemaErrors = 5;

    /// <summary>A text read the record holds, in characters, before it is marked as cut.</summary>
    public const int MostTextHeld = 200;

    /// <summary>Decides a numeric assertion, about the status or the duration, which reads no body.</summary>
    public static AssertionResult Numeric(Assertion assertion, ReceivedResponse response)
    {
        // Both arguments are required; a null one throws rather than yielding a result.
        ArgumentNullException.ThrowIfNull(assertion);
        ArgumentNullException.ThrowIfNull(response);

        // The check is the number the client recorded, the duration rounded to whole milliseconds.
        var received = assertion.Target switch
        {
            AssertionTarget.Status => response.StatusCode,
            AssertionTarget.Duration => Math.Round(response.Duration.TotalMilliseconds),
            _ => throw new ArgumentException("The assertion is about neither the status nor the duration.", nameof(assertion))
        };

        // The received number is written in the invariant culture, so a status of 404 is quoted as
        // "404" and a duration of 12.0 ms as "12", whatever the machine's culture.
        var actual = received.ToString(CultureInfo.InvariantCulture);
        // An expectation that is not a finite number leaves the check unevaluated rather than
        // failed, and the received number is still quoted.
        if (!TryNumber(assertion.Expected, out var expected))
            return AssertionResult.Unevaluated(assertion, AssertionFailure.ExpectedNotNumber) with { Actual = actual };

        // An operator that has no meaning for a number, such as Contains or Exists, fails the
        // check rather than throwing.
        var outcome = assertion.Operator switch
        {
            AssertionOperator.Equals => received == expected,
            AssertionOperator.NotEquals => received != expected,
            AssertionOperator.LessThan => received < expected,
            AssertionOperator.GreaterThan => received > expected,
            _ => false,
        };
        return new() { Assertion = assertion, Passed = outcome, Actual = actual };
    }

    /// <summary>Decides a header assertion over the received headers, their names compared without case.</summary>
    public static AssertionResult Header(Assertion assertion, IReadOnlyList<HttpHeader> headers)
    {
        ArgumentNullException.ThrowIfNull(assertion);
        ArgumentNullException.ThrowIfNull(headers);

        // The header is named by its selector, trimmed of stray blanks, and the values under that name are collected — a header may
        // come any number of times. The written form is the values joined, which is what the outcome quotes.
        var name = assertion.Selector.Trim();
        // Values keep the order their headers arrived in, so two values "a" and "b" are quoted as
        // "a, b".
        var values = headers
            .Where(header => string.Equals(header.Name, name, StringComparison.OrdinalIgnoreCase))
            .Select(header => header.Value)
            .ToList();
        var expected = assertion.Expected;
        // With no header of that name, actual stays null, which the result reads as nothing
        // received.
        var actual = values.Count is 0 ? null : string.Join(", ", values);

        // A header's value is text as received, so a pattern is tested against the values themselves.
        if (assertion.Operator is AssertionOperator.Matches)
            return Matched(assertion, values, actual);

        var outcome = assertion.Operator switch
        {
            AssertionOperator.Exists => values.Count > 0,
            AssertionOperator.NotExists => values.Count is 0,

            // A header that arrives more than once satisfies an expectation any one of its values meets.
            AssertionOperator.Equals => values.Any(value => string.Equals(value, expected, StringComparison.Ordinal)),
            AssertionOperator.NotEquals => values.Any(value => !string.Equals(value, expected, StringComparison.Ordinal)),
            AssertionOperator.Contains => values.Any(value => value.Contains(expected, StringComparison.Ordinal)),
            _ => false,
        };
        return Result(assertion, outcome, actual);
    }

    /// <summary>
    /// Decides the JSON body assertions, where <paramref name="matches"/> are what the expression found — the runner evaluates
    /// the expression over the body it read, and nothing here touches either.
    /// </summary>
    public static AssertionResult Json(Assertion assertion, IReadOnlyList<JsonNode?> matches)
    {
        ArgumentNullException.ThrowIfNull(assertion);
        ArgumentNullException.ThrowIfNull(matches);

        // The first match is the one a comparison reads and a message quotes.
        var found = matches.Count > 0;
        var value = found ? matches[0] : null;
        // A match that is a JSON null is quoted as "null". This differs from no match at all,
        // where actual stays null.
        var actual = found ? Written(value) : null;

        switch (assertion.Operator)
        {
            case AssertionOperator.Exists:
                return Result(assertion, found, actual);
            case AssertionOperator.NotExists:
                return Result(assertion, !found, actual);
            case AssertionOperator.LessThan or AssertionOperator.GreaterThan:
            {
                // The expectation is checked first, so a non-numeric expectation is reported as
                // unevaluated even when nothing matched.
                if (!TryNumber(assertion.Expected, out var expected))
                    return AssertionResult.Unevaluated(assertion, AssertionFailure.ExpectedNotNumber) with { Actual = actual };

                if (found is not false && value is JsonValue { } scalar && scalar.GetValueKind() == JsonValueKind.Number &&
                    assertion.Operator is not AssertionOperator.LessThan && scalar.GetValue<double>() is double greater)
                    return Result(assertion, greater > expected, actual);
                if (found is not false && value is JsonValue { } scalar2 && scalar2.GetValueKind() == JsonValueKind.Number &&
                    scalar2.GetValue<double>() is double less)
                    return Result(assertion, less < expected, actual);
                // A missing match, or one that is not a JSON number (the string "5" included),
                // fails the ordering rather than leaving it unevaluated.
                return Result(assertion, passed: false, actual);
            }
            default:
            {
                // Every remaining operator needs a match; without one the check fails and quotes
                // nothing.
                if (found is false)
                    return Result(assertion, passed: false, actual: null);

                // A pattern is tested against the match read as text — a string as itself rather than in its quoted form.
                if (assertion.Operator is AssertionOperator.Matches)
                {
                    // Any other match is tested in its compact written form. The number 42 is
                    // tested as 42, an object as {"a":1}.
                    var to = value is JsonValue { } scalar && scalar.GetValueKind() == JsonValueKind.String
                        ? scalar.GetValue<string>()
                        : actual;
                    return Matched(assertion, new[] { to! }, actual);
                }

                // The expectation 42 parses as a number and so does not equal the string "42". The
                // expectation abc does not parse, so it becomes the string abc.
                var expected = Expected(assertion.Expected);
                bool outcome;
                switch (assertion.Operator)
                {
                    // Judged as JSON rather than as text, so objects that arrived with their keys in a different order agree.
                    case AssertionOperator.Equals:
                        outcome = JsonNode.DeepEquals(value, expected);
                        break;
                    case AssertionOperator.NotEquals:
                        outcome = !JsonNode.DeepEquals(value, expected);
                        break;

                    // For an array, one that has the expected as its element; for a text, one that contains it; otherwise none.
                    case AssertionOperator.Contains:
                        // For text, a quoted expectation such as "ab" is unwrapped to ab before
                        // the containment; an unquoted one is used as written.
                        outcome = value switch
                        {
                            JsonArray array => array.Any(element => JsonNode.DeepEquals(element, expected)),
                            JsonValue { } text when text.GetValueKind() == JsonValueKind.String =>
                                text.GetValue<string>().Contains(TextOf(expected, assertion.Expected), StringComparison.Ordinal),
                            _ => false,
                        };
                        break;
                    default:
                        outcome = false;
                        break;
                }

                return Result(assertion, outcome, actual);
            }
        }
    }

    /// <summary>Decides a text body assertion over the body as received.</summary>
    public static AssertionResult Text(Assertion assertion, string text)
    {
        ArgumentNullException.ThrowIfNull(assertion);
        ArgumentNullException.ThrowIfNull(text);

        // Whatever is recorded of a received text is at most the first stretch of it plus a mark that it was cut.
        var held = text.Length > MostTextHeld ? string.Concat(text.AsSpan(0, MostTextHeld), "…") : text;
        // The pattern and the containment read the whole text; only the quoted actual is cut. A
        // 500-character body is quoted as its first 200 characters plus the mark. Any other
        // operator fails the check.
        return assertion.Operator switch
        {
            AssertionOperator.Matches => Matched(assertion, new[] { text }, held),
            AssertionOperator.Contains => Result(assertion, text.Contains(assertion.Expected, StringComparison.Ordinal), held),
            AssertionOperator.NotContains => Result(assertion, !text.Contains(assertion.Expected, StringComparison.Ordinal), held),
            _ => Result(assertion, passed: false, held),
        };
    }

    /// <summary>
    /// Decides an XML assertion, where <paramref name="values"/> are what the expression read — the runner evaluates the expression over the
    /// body it read, and nothing here touches either. Only the first value is held and compared as what was received.
    /// </summary>
    public static AssertionResult Xml(Assertion assertion, IReadOnlyList<string> values)
    {
        ArgumentNullException.ThrowIfNull(assertion);
        ArgumentNullException.ThrowIfNull(values);
        var actual = values.Count > 0 ? values[0] : null;

        switch (assertion.Operator)
        {
            case AssertionOperator.Exists:
                return Result(assertion, actual is not null, actual);
            case AssertionOperator.NotExists:
                return Result(assertion, actual is null, actual);
            case AssertionOperator.LessThan or AssertionOperator.GreaterThan:
            {
                if (!TryNumber(assertion.Expected, out var expected))
                    return AssertionResult.Unevaluated(assertion, AssertionFailure.ExpectedNotNumber) with { Actual = actual };
                // A received value that does not read as a finite number fails the ordering rather
                // than leaving the check unevaluated.
                var outcome = actual is not null && TryNumber(actual, out var received) &&
                              (assertion.Operator is AssertionOperator.LessThan ? received < expected : received > expected);
                return Result(assertion, outcome, actual);
            }
            default:
            {
                if (actual is null)
                    return Result(assertion, passed: false, actual: null);
                // Equality holds on the exact text or on equal numbers, so "1.0" equals "1" and "
                // 7 " equals "7". Contains stays purely textual.
                var equal = string.Equals(actual, assertion.Expected, StringComparison.Ordinal) ||
                            TryNumber(actual, out var value) && TryNumber(assertion.Expected, out var wanted) && value == wanted;
                var outcome = assertion.Operator switch
                {
                    AssertionOperator.Equals => equal,
                    AssertionOperator.NotEquals => !equal,
                    AssertionOperator.Contains => actual.Contains(assertion.Expected, StringComparison.Ordinal),
                    _ => false,
                };
                return Result(assertion, outcome, actual);
            }
        }
    }

    /// <summary>
    /// Decides the schema assertion from what the evaluation of the received body against the schema found; a schema that did not parse answers <see
    /// cref="AssertionFailure.InvalidSchema"/> before there is an evaluation, in the caller who read the file.
    /// </summary>
    public static AssertionResult Schema(Assertion assertion, IReadOnlyList<AssertionSchemaError> errors)
    {
        ArgumentNullException.ThrowIfNull(assertion);
        ArgumentNullException.ThrowIfNull(errors);

        // The outcome rests on all the errors, though at most the first five are kept; an empty
        // list passes.
        return new AssertionResult { Assertion = assertion, Passed = errors.Count == 0, SchemaErrors = [.. errors.Take(MostSchemaErrors)] };
    }

    // Where what is tested is received text: a header's values, a JSON match read as text, or the whole body. The pattern keeps the
    // same time limit as every other compiled expression.
    private static AssertionResult Matched(Assertion assertion, IReadOnlyList<string> values, string? actual)
    {
        Regex pattern;
        try
        {
            // The pattern is built from the expectation on every check. An invalid one makes the
            // check unevaluated, not a lost expectation.
            pattern = new(assertion.Expected, RegexOptions.CultureInvariant, ExtractionRead.ExpressionTimeout);
        }
        catch (ArgumentException)
        {
            return AssertionResult.Unevaluated(assertion, AssertionFailure.InvalidExpression) with { Actual = actual };
        }

        try
        {
            // Any one value that matches passes. With no values, as for a missing header, the
            // check fails.
            return Result(assertion, values.Any(pattern.IsMatch), actual);
        }
        catch (RegexMatchTimeoutException)
        {
            // A timeout on any value tested leaves the whole check unevaluated, even when other
            // values were already tried.
            return AssertionResult.Unevaluated(assertion, AssertionFailure.ExpressionTimedOut) with { Actual = actual };
        }
    }

    // What an expectation is as a document when it parses as one — a number, a boolean, null, an object, an array — and otherwise is the text itself, so an
    // expectation that is meant as a string agrees with a string without being written quoted.
    private static JsonNode? Expected(string expected)
    {
        try
        {
            // Parsing the text null yields a null node, so that expectation equals a match that is
            // a JSON null.
            return JsonNode.Parse(expected);
        }
        catch (JsonException)
        {
            return JsonValue.Create(expected);
        }
    }

    // A text's own characters, without quotation, for a containment over text.
    private static string TextOf(JsonNode? expected, string written)
        => expected is JsonValue value && value.GetValueKind() == JsonValueKind.String ? value.GetValue<string>() : written;

    // What is written down of a received value, compact.
    private static string Written(JsonNode? node) => node?.ToJsonString(Compact) ?? "null";

    // A strict number reader, so a second number hiding behind a parsable prefix is not taken for a reading, and a value that does not fit is not one either.
    private static bool TryNumber(string written, out double number)
        => double.TryParse(written.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number) && double.IsFinite(number);
    /// <summary>
    /// A result built here never carries a failure, so its Passed is about the response itself.
    /// </summary>
    private static AssertionResult Result(Assertion assertion, bool passed, string? actual) => new() { Assertion = assertion, Passed = passed, Actual = actual };

    // Output with its strings' characters verbatim.
    private static readonly JsonSerializerOptions Compact = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
}
