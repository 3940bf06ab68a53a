using SylaZa.Contracts.Assertions;
using SylaZa.Domain.Assertions;

namespace SylaZa.Application.Assertions;

/// <summary>The pure assertion rules, exposed in contract vocabulary for the presentation layer.</summary>
public static class AssertionRules
{
    /// <summary>The comparisons a subject offers, in display order.</summary>
    public static IReadOnlyList<AssertionComparison> ComparisonsOf(AssertionSubject subject) =>
        [.. Assertion.OperatorsOf(AssertionTranslation.ToDomain(subject)).Select(AssertionTranslation.ToContract)];

    /// <summary>Whether the subject names its value by a selector rather than comparing it as written.</summary>
    public static bool HasSelector(AssertionSubject subject) => Assertion.HasSelector(AssertionTranslation.ToDomain(subject));

    /// <summary>Whether the comparison compares against the assertion's expected value.</summary>
    public static bool HasExpected(AssertionComparison comparison) => Assertion.HasExpected(AssertionTranslation.ToDomain(comparison));
}
