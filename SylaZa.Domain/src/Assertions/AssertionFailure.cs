namespace SylaZa.Domain.Assertions;

/// <summary>Why a check could not be evaluated at all.</summary>
public enum AssertionFailure
{
    /// <summary>
    /// Each value marks a result as unevaluated, and such a result never counts as passed.
    /// </summary>
    BodyNotJson,
    InvalidJsonPath,
    ExpectedNotNumber,
    InvalidSchema,
    BodyNotXml,
    InvalidXPath,
    InvalidExpression,
    ExpressionTimedOut
}
