using SylaZa.Domain.Requests;

namespace SylaZa.Domain.Assertions;

/// <summary>What one assertion's check decided.</summary>
public sealed record AssertionResult
{
    /// <summary>The assertion that was checked.</summary>
    public required Assertion Assertion { get; init; }

    /// <summary>Whether the expectation was met.</summary>
    public required bool Passed { get; init; }

    /// <summary>What was received, as the outcome quotes it, or null where nothing was received at all.</summary>
    public string? Actual { get; init; }

    /// <summary>What the check could not evaluate at all, as a failure distinct from one the expectation lost; null where <see cref="Passed"/> is about the response.</summary>
    public AssertionFailure? Failure { get; init; }

    /// <summary>The schema's errors over the received body, at most <see cref="AssertionCheck.MostSchemaErrors"/> of them.</summary>
    public IReadOnlyList<AssertionSchemaError> SchemaErrors { get; init; } = [];

    /// <summary>A human-readable account of the outcome.</summary>
    public string? Message { get; init; }

    /// <summary>
    /// An unevaluated result never passes and carries its failure. Callers add the quoted actual
    /// with a with-expression where they have one.
    /// </summary>
    public static AssertionResult Unevaluated(Assertion assertion, AssertionFailure failure)
        => new() { Assertion = assertion, Passed = false, Failure = failure };

    // The schema errors are compared by their contents rather than by the list that holds them.
    public bool Equals(AssertionResult? other)
        => other is not null && Assertion == other.Assertion && Passed == other.Passed && Actual == other.Actual &&
           Failure == other.Failure && Message == other.Message && SchemaErrors.SequenceEqual(other.SchemaErrors);

    /// <summary>
    /// Only the count of schema errors enters the hash. This stays consistent with Equals, since
    /// results equal by contents have equal counts.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Assertion, Passed, Actual, Failure, Message, SchemaErrors.Count);
}
