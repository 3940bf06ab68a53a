using SylaZa.Contracts.Schemas;

namespace SylaZa.Contracts.Assertions;

// What a response can be checked against.
public enum AssertionSubject
{
    // The numeric status code.
    Status = 0,

    // One response header's value, named by the draft.
    Header = 1,

    // The parsed JSON body; checkable with the JSON functions and comparisons.
    JsonBody = 2,

    // The body validated against the draft's own JSON Schema; carries no
    // comparison and no expected value.
    JsonSchema = 3,

    // The parsed XML body; checkable with the XML functions and comparisons.
    XmlBody = 4,

    // The body as text.
    TextBody = 5,

    // The wall-clock duration of the send, in milliseconds.
    Duration = 6,
}

// How a response is compared with the draft's expected value.
public enum AssertionComparison
{
    /// <summary>
    /// The integers are persisted, so a new comparison goes after NotContains, the last member, and
    /// never between existing ones.
    /// </summary>
    Equals = 0,

    // The negation of Equals.
    NotEquals = 1,

    Contains = 2,

    // True when the subject can be resolved against the response; no compared
    // value.
    Exists = 3,

    NotExists = 4,

    LessThan = 5,

    GreaterThan = 6,

    // .NET regular expression; an invalid pattern is an invalid assertion.
    Matches = 7,

    // Appended after Matches so the persisted integers of every earlier
    // member still round-trip unchanged.
    NotContains = 8,
}

// Why an assertion fails. Absent (null on an outcome) means the check held.
public enum AssertionReason
{
    // The subject or expression needed a JSON body and the response had none.
    BodyNotJson = 0,

    // The JSON path was structurally invalid (and not an invalid expression).
    InvalidJsonPath = 1,

    ExpectedNotNumber = 2,

    // The schema is not valid JSON, or does not compile as a JSON Schema —
    // an invalid draft, reported before any body is read.
    InvalidSchema = 3,

    // The body is not valid XML.
    BodyNotXml = 4,

    // The XPath expression is malformed.
    InvalidXPath = 5,

    // An engine's own compile or apply rejected the expression — an invalid
    // draft, never a false result.
    InvalidExpression = 6,

    // Evaluation exceeded its bound, and is reported invalid rather than false.
    ExpressionTimedOut = 7,
}
