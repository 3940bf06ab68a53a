namespace SylaZa.Domain.Assertions;

/// <summary>How an assertion compares what was received with what it expects.</summary>
public enum AssertionOperator
{
    /// <summary>
    /// Not every operator applies to every target; an operator a check does not handle fails it.
    /// </summary>
    Equals,
    NotEquals,
    Contains,
    Exists,
    NotExists,
    LessThan,
    GreaterThan,
    Matches,
    NotContains
}
