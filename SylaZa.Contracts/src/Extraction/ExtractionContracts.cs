namespace SylaZa.Contracts.Extraction;

// What a rule points into the response; edit the rule to change it.
public enum ExtractionOrigin
{
    // A path into the response body, read as JSON.
    JsonBody = 0,

    // A header's value, by name and zero-based index.
    Header = 1,

    // The numeric status code.
    Status = 2,

    // The expression engine over the response text body.
    TextBody = 3,
}

// Where a promotion writes; choosing a scope never writes — nothing is
// written until Apply is pressed.
public enum ExtractionScope
{
    // The active environment, which may be none.
    ActiveEnvironment = 0,

    // The source item's own collection or folder.
    Collection = 1,
}

// Why a rule's evaluation or a promotion was refused — presented in the
// active language by the host, never raw .NET text. Values append only.
public enum ExtractionReason
{
    /// <summary>
    /// Shares names with AssertionReason but not integers: BodyNotJson, InvalidJsonPath and
    /// InvalidExpression are 1, 2 and 5 here, and 0, 1 and 6 there. Only ExpressionTimedOut is 7 in
    /// both, so convert by name, never by cast.
    /// </summary>
    InvalidVariableName = 0,
    BodyNotJson = 1,
    InvalidJsonPath = 2,
    PathNotFound = 3,
    HeaderNotFound = 4,

    // The engines' own compile or apply rejected the expression — an invalid
    // rule, never a false result.
    InvalidExpression = 5,

    /// <summary>
    /// The expression was valid but matched nothing. This is distinct from InvalidExpression, which
    /// marks a bad rule.
    /// </summary>
    ExpressionNotMatched = 6,

    ExpressionTimedOut = 7,

    // A promotion's destination scope is secret-backed and its store
    // refused the value.
    SecretRefused = 8,

    // A promotion's destination is a Collection scope and the tab's source
    // item was never saved.
    NotSaved = 9,
}
