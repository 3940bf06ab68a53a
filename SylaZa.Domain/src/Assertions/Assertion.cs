namespace SylaZa.Domain.Assertions;

/// <summary>
/// An assertion is one property of the outcome of a bursting that the request is expected to verify for it to
/// pass, like the status code of the response, or a value within its body; a request may have any number of
/// assertions.
/// </summary>
public sealed record Assertion
{
    /// <summary>
    /// The first entry of each list is the operator that new assertions start with, so Equals must
    /// stay first here.
    /// </summary>
    private static readonly IReadOnlyList<AssertionOperator> Numeric =
    [
        AssertionOperator.Equals,
        AssertionOperator.NotEquals,
        AssertionOperator.LessThan,
        AssertionOperator.GreaterThan
    ];

    /// <summary>
    /// Header values are compared as text, so ordering operators are absent.
    /// </summary>
    private static readonly IReadOnlyList<AssertionOperator> Textual =
    [
        AssertionOperator.Equals,
        AssertionOperator.NotEquals,
        AssertionOperator.Contains,
        AssertionOperator.Exists,
        AssertionOperator.NotExists,
        AssertionOperator.Matches
    ];

    /// <summary>
    /// This list is also the fallback for every target that OperatorsOf does not name, JsonBody
    /// included. A new target gets these operators unless it is mapped explicitly.
    /// </summary>
    private static readonly IReadOnlyList<AssertionOperator> OfJson =
    [
        AssertionOperator.Equals,
        AssertionOperator.NotEquals,
        AssertionOperator.Contains,
        AssertionOperator.Exists,
        AssertionOperator.NotExists,
        AssertionOperator.LessThan,
        AssertionOperator.GreaterThan,
        AssertionOperator.Matches
    ];

    /// <summary>
    /// This list differs from the JSON one only by lacking Matches.
    /// </summary>
    private static readonly IReadOnlyList<AssertionOperator> OfXml =
    [
        AssertionOperator.Equals,
        AssertionOperator.NotEquals,
        AssertionOperator.Contains,
        AssertionOperator.Exists,
        AssertionOperator.NotExists,
        AssertionOperator.LessThan,
        AssertionOperator.GreaterThan
    ];

    /// <summary>
    /// New text-body assertions start with Matches. This is the only list that offers NotContains,
    /// and it has neither Equals nor Exists.
    /// </summary>
    private static readonly IReadOnlyList<AssertionOperator> OfText =
    [
        AssertionOperator.Matches,
        AssertionOperator.Contains,
        AssertionOperator.NotContains
    ];

    /// <summary>
    /// A JSON schema target allows Matches alone, so every valid schema assertion uses that
    /// operator.
    /// </summary>
    private static readonly IReadOnlyList<AssertionOperator> OfSchema = [AssertionOperator.Matches];

    /// <summary>
    /// Tells whether the assertion is part of the evaluation of every bursting of the request that comprises it;
    /// disabled assertions are kept within the document of the request, although it is not evaluated, in order that
    /// a test can enable them without having to be restated.
    /// </summary>
    public required bool Enabled
    {
        get;
        init => field = value;
    }

    /// <summary>
    /// Which property of the outcome of the bursting is evaluated.
    /// </summary>
    public required AssertionTarget Target
    {
        get;
        init => field = value;
    }

    /// <summary>
    /// The instruction that locates within the response the value that is evaluated, when
    /// the <see cref="Target"/> is one that is given a selector, and is otherwise empty.
    /// </summary>
    public required string Selector
    {
        get;
        init => field = value;
    }

    /// <summary>
    /// The condition that the value has to meet for the assertion to pass.
    /// </summary>
    public required AssertionOperator Operator
    {
        get;
        init => field = value;
    }

    /// <summary>
    /// The value that the value is compared against, written the way the operator expects it to be, when the
    /// operator compares the value against an expectation, and empty otherwise.
    /// </summary>
    public required string Expected
    {
        get;
        init => field = value;
    }

    /// <summary>
    /// Tells whether the assertion is meaningful, that is, whether the operator may be evaluated on the value of the
    /// target.
    /// </summary>
    public bool IsValid => OperatorsOf(Target).Contains(Operator);

    /// <summary>
    /// Lists the operators that the value of a <paramref name="target"/> may be evaluated against, whose first is the
    /// one that new assertions are created with.
    /// </summary>
    public static IReadOnlyList<AssertionOperator> OperatorsOf(AssertionTarget target) => target switch
    {
        AssertionTarget.Status or AssertionTarget.Duration => Numeric,
        AssertionTarget.Header => Textual,
        AssertionTarget.XmlBody => OfXml,
        AssertionTarget.TextBody => OfText,
        AssertionTarget.JsonSchema => OfSchema,
        _ => OfJson
    };

    /// <summary>
    /// Tells whether the value that a <paramref name="target"/> stands for is located within the response, and
    /// so whether the assertion is given a selector to locate it within.
    /// </summary>
    public static bool HasSelector(AssertionTarget target) => target is
        AssertionTarget.Header or
        AssertionTarget.JsonBody or
        AssertionTarget.XmlBody;

    /// <summary>
    /// Tells whether an <paramref name="operator"/> compares the value to an expectation, and so whether the assertion
    /// is given an expected value to compare the value to.
    /// </summary>
    public static bool HasExpected(AssertionOperator @operator) => @operator is not (
        AssertionOperator.Exists or
        AssertionOperator.NotExists);
}
