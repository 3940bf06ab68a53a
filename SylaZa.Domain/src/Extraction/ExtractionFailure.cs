namespace SylaZa.Domain.Extraction;

/// <summary>Why a storage was refused rather than performed.</summary>
public enum ExtractionFailure
{
    /// <summary>The target is not a valid variable name.</summary>
    InvalidVariableName,

    /// <summary>A JSON body was asked for of one that did not parse as JSON.</summary>
    BodyNotJson,

    /// <summary>A JSON body's expression is not a valid one.</summary>
    InvalidJsonPath,

    /// <summary>A JSON body's expression found nothing in a body that parsed.</summary>
    PathNotFound,

    /// <summary>
    /// The response carried no header under the requested name, so nothing was stored.
    /// </summary>
    HeaderNotFound,

    /// <summary>A pattern is not one this engine reads.</summary>
    InvalidExpression,

    /// <summary>A pattern found nothing in what it was read over.</summary>
    ExpressionNotMatched,

    /// <summary>A pattern ran past its time limit.</summary>
    ExpressionTimedOut,

    SecretRefused,

    /// <summary>The collection was not saved and its directory is unknown.</summary>
    NotSaved,
}
