using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using SylaZa.Domain.Sending;

namespace SylaZa.Domain.Extraction;

/// <summary>A <see cref="ExtractionRead"/> is how each source shape becomes the raw text the expression narrows.</summary>
/// <remarks>
/// <para>
/// Every source shape reduces to the same raw text, because the expression is matched against text rather than
/// a tree. That is what lets one expression run against a status, a header, a JSON path, or a text body without
/// the definition knowing which it was handed. The shape-specific step in each reader is therefore only how the
/// value is located, never how it is matched or named.
/// </para>
///
/// <para>
/// An expression with no capture group keeps its whole match; an expression with one keeps only what its first
/// group matched, and <see cref="ExpressionTimeout"/> bounds the work either way.
/// </para>
///
/// <para>
/// An absent value, an invalid expression, an expression that matched nothing, an expression that never
/// finished, and an invalid variable name are distinct reasons rather than one &quot;did not apply&quot;.
/// </para>
/// </remarks>
public static class ExtractionRead
{
    /// <summary>The wall-clock budget one read gets before it is reported rather than waited on.</summary>
    /// <remarks>
    /// Long enough that no well-authored expression comes close, and short enough that a pathological one
    /// fails quickly rather than holding a request open.
    /// </remarks>
    public static readonly TimeSpan ExpressionTimeout = TimeSpan.FromSeconds(1);

    /// <summary>Reads the numeric code a response status names.</summary>
    /// <remarks>
    /// The code is written in invariant digits and then narrowed through the same expression surface as every
    /// other source.
    /// </remarks>
    public static ExtractionResult Status(ResponseExtraction extraction, int statusCode) =>
        Narrowed(extraction, statusCode.ToString(System.Globalization.CultureInfo.InvariantCulture));

    /// <summary>Reads the first response header with the authored header name.</summary>
    /// <remarks>
    /// Matching is exact but ignores case, because HTTP header names are compared
    /// case-insensitively while the authored name should keep its spelling. Only the first header carrying that
    /// name is read.
    /// # <see href="https://www.rfc-editor.org/rfc/rfc9110#section-5.1"/>
    /// </remarks>
    public static ExtractionResult Header(
        ResponseExtraction extraction,
        IReadOnlyList<HttpHeader> headers)
    {
        ArgumentNullException.ThrowIfNull(extraction);
        ArgumentNullException.ThrowIfNull(headers);

        // Only the authored selector is trimmed; the header names are compared exactly as
        // received.
        var wanted = extraction.Selector.Trim();
        var matched = headers.FirstOrDefault(header =>
            string.Equals(header.Name, wanted, StringComparison.OrdinalIgnoreCase));

        // A header that exists with an empty value is still a found value and goes on to the
        // expression.
        return matched is null
            ? Refused(extraction, ExtractionFailure.HeaderNotFound)
            : Narrowed(extraction, matched.Value);
    }

    /// <summary>Reads a value out of a JSON body from the nodes a path evaluation produced.</summary>
    /// <remarks>
    /// Takes the selected nodes rather than the body and a path, because what to do with one node depends on
    /// what it is. A JSON string is unwrapped to its text rather than returned with its quotes, since the
    /// quotes are how JSON spells a string and not part of the value; every other node is returned as its
    /// JSON text, and that includes a number or a boolean. Only the first selected node is read.
    /// # <see href="https://www.rfc-editor.org/rfc/rfc9535"/>
    /// </remarks>
    public static ExtractionResult Json(ResponseExtraction extraction, IReadOnlyList<JsonNode?> matches)
    {
        ArgumentNullException.ThrowIfNull(extraction);
        ArgumentNullException.ThrowIfNull(matches);

        if (matches.Count == 0)
        {
            return Refused(extraction, ExtractionFailure.PathNotFound);
        }

        var selected = matches[0];
        // A JSON null leaves selected null, which is read as the text "null", so it is narrowed
        // rather than refused as not found.
        var read = selected is JsonValue value && value.GetValueKind() == JsonValueKind.String
            ? value.GetValue<string>()
            : selected?.ToJsonString(Compact) ?? "null";

        return Narrowed(extraction, read);
    }

    /// <summary>Reads a text body as it was received.</summary>
    /// <remarks>
    /// The text is handed over whole rather than sliced here, because how much of a body is kept is the
    /// expression's to author.
    /// </remarks>
    public static ExtractionResult Text(ResponseExtraction extraction, string text)
    {
        // A null body throws instead of being refused, so every caller has to supply at least an
        // empty string.
        ArgumentNullException.ThrowIfNull(text);

        return Narrowed(extraction, text);
    }

    /// <summary>Builds the refusal a source shape reports without a value to read.</summary>
    /// <remarks>
    /// A source shape can fail before there is any text to narrow, and that failure is about the value rather
    /// than the expression, so it names one of the not-found reasons. An invalid variable name still takes
    /// precedence: the name is told first because no value is worth finding for a name that could not take one.
    /// A caller with a found value goes through the expression instead.
    /// </remarks>
    public static ExtractionResult Refused(ResponseExtraction extraction, ExtractionFailure failure)
    {
        ArgumentNullException.ThrowIfNull(extraction);

        return ExtractionResult.Failed(
            extraction,
            ResponseExtraction.IsValidVariable(extraction.Variable) ? failure : ExtractionFailure.InvalidVariableName);
    }

    /// <summary>Narrows a value's text with the authored expression and records what it read.</summary>
    /// <remarks>
    /// An empty expression returns the text unchanged. The invalid variable name is checked first: recording a
    /// perfect read under an unauthorable name would be worse than refusing it, and naming the variable problem
    /// rather than an unrelated expression failure sends the author to the right field.
    /// </remarks>
    private static ExtractionResult Narrowed(ResponseExtraction extraction, string read)
    {
        ArgumentNullException.ThrowIfNull(extraction);

        if (!ResponseExtraction.IsValidVariable(extraction.Variable))
        {
            return ExtractionResult.Failed(extraction, ExtractionFailure.InvalidVariableName);
        }

        // An empty expression keeps the whole text and has no time budget, since no matching is
        // run.
        if (extraction.Expression.Length == 0)
        {
            return ExtractionResult.Read(extraction, read);
        }

        Regex pattern;
        try
        {
            // The pattern is built anew on each read, and the timeout given here bounds every
            // Match on it.
            pattern = new Regex(
                extraction.Expression,
                RegexOptions.CultureInvariant,
                ExpressionTimeout);
        }
        catch (ArgumentException)
        {
            // An authored pattern that will not parse throws ArgumentException, which is reported
            // as a result and not thrown to the caller.
            return ExtractionResult.Failed(extraction, ExtractionFailure.InvalidExpression);
        }

        try
        {
            var match = pattern.Match(read);
            if (!match.Success)
            {
                return ExtractionResult.Failed(extraction, ExtractionFailure.ExpressionNotMatched);
            }

            return ExtractionResult.Read(
                extraction,
                match.Groups.Count > 1 ? match.Groups[1].Value : match.Value);
        }
        catch (RegexMatchTimeoutException)
        {
            // The timeout can only be raised during matching, after construction has succeeded.
            return ExtractionResult.Failed(extraction, ExtractionFailure.ExpressionTimedOut);
        }
    }

    /// <summary>The options a non-string node is written with, which leave non-ASCII text unescaped.</summary>
    private static readonly JsonSerializerOptions Compact = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };
}
