/*
 * Turns assertion data into localized text for the UI: a rule sentence with its blanks filled, one
 * sentence per schema error, and labelled dropdown options for subjects and comparisons. Every
 * piece of text is a resource lookup through the injected localizer. Option values are enum names
 * from ToString, so only the label depends on the language. RuleOf and the option builders reuse
 * SubjectOf and ComparisonOf, and AssertionRules decides which blanks a rule has and which
 * comparisons a subject offers.
 */
using SylaZa.Contracts.Assertions;
using SylaZa.Contracts.Schemas;
using SylaZa.Application.Assertions;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Requests;

/// <summary>
/// Tradução do contrato de uma asserção (roteiro checks.md 3.3.5.2).
/// O contrato guarda os rótulos em inglês e é instalável em outra cópia,
/// em outro idioma — guardá-los como vieram seria aprender contra o
/// contrato o idioma em que aquela cópia foi escrita (3.3.5.3).
/// </summary>
public sealed class AssertionWording(
    IStringLocalizer<AssertionWording> text)
{
    /// <summary>
    /// A null localizer fails when the instance is built rather than at the first lookup.
    /// </summary>
    private IStringLocalizer<AssertionWording> Text { get; } = text
        ?? throw new ArgumentNullException(nameof(text));

    /// <summary>Sentença-modelo com lacunas (roteiro checks.md 3.3.5.8).</summary>
    public string RuleOf(AssertionDraft assertion)
    {
        ArgumentNullException.ThrowIfNull(assertion);

        // A JSON Schema rule has one fixed sentence with no subject, comparison or blanks, so it
        // returns before any other wording is looked up.
        if (assertion.Subject == AssertionSubject.JsonSchema)
        {
            return Text["AssertionWording_Rule_Schema"];
        }

        string subject = SubjectOf(assertion.Subject);
        string comparison = ComparisonOf(assertion.Comparison);

        // The two flags pick one of four templates, and each template's placeholders must follow
        // the order of the arguments passed with it. For example, with a selector and no expected
        // value, the Selector template gets subject, selector and comparison as {0}, {1} and {2}.
        bool hasSelector = AssertionRules.HasSelector(assertion.Subject);
        bool hasExpected = AssertionRules.HasExpected(assertion.Comparison);

        return (hasSelector, hasExpected) switch
        {
            (true, true) => Text[
                "AssertionWording_Rule_SelectorExpected",
                subject, assertion.Selector, comparison, assertion.Expected],
            (true, false) => Text[
                "AssertionWording_Rule_Selector",
                subject, assertion.Selector, comparison],
            (false, true) => Text[
                "AssertionWording_Rule_Expected",
                subject, comparison, assertion.Expected],
            _ => Text["AssertionWording_Rule", subject, comparison],
        };
    }

    /// <summary>Frase de um erro do mestre (roteiro 3.3.5.3).</summary>
    public string SchemaErrorOf(AssertionSchemaError error)
    {
        ArgumentNullException.ThrowIfNull(error);

        // first is empty when there are no subjects. Every kind-specific arm below requires Count
        // > 0, so an empty list always falls to the Other template, which shows error.Message
        // instead.
        IReadOnlyList<string> wanted = error.Subjects;
        string first = wanted.Count > 0 ? wanted[0] : string.Empty;

        // Required and Enum list every subject joined by commas. Type joins them with " | " and
        // adds the received value, or an empty string when it is null. For example, ["string",
        // "number"] becomes "string | number". The remaining kinds show only the first subject.
        LocalizedString words = (error.Kind, wanted.Count) switch
        {
            (BodyDiagnosticKind.Required, > 0) =>
                Text["AssertionWording_SchemaError_Required",
                    error.Path, string.Join(", ", wanted)],
            (BodyDiagnosticKind.Type, > 0) =>
                Text["AssertionWording_SchemaError_Type",
                    error.Path, string.Join(" | ", wanted), error.Received ?? string.Empty],
            (BodyDiagnosticKind.Enum, > 0) =>
                Text["AssertionWording_SchemaError_Enum",
                    error.Path, string.Join(", ", wanted)],
            (BodyDiagnosticKind.Const, > 0) =>
                Text["AssertionWording_SchemaError_Const",
                    error.Path, first],
            (BodyDiagnosticKind.AdditionalProperty, > 0) =>
                Text["AssertionWording_SchemaError_AdditionalProperty",
                    error.Path, first],
            (BodyDiagnosticKind.Minimum, > 0) =>
                Text["AssertionWording_SchemaError_Minimum",
                    error.Path, first],
            (BodyDiagnosticKind.Maximum, > 0) =>
                Text["AssertionWording_SchemaError_Maximum",
                    error.Path, first],
            (BodyDiagnosticKind.MinLength, > 0) =>
                Text["AssertionWording_SchemaError_MinLength",
                    error.Path, first],
            (BodyDiagnosticKind.MaxLength, > 0) =>
                Text["AssertionWording_SchemaError_MaxLength",
                    error.Path, first],
            (BodyDiagnosticKind.Pattern, > 0) =>
                Text["AssertionWording_SchemaError_Pattern",
                    error.Path, first],
            _ => Text["AssertionWording_SchemaError_Other", error.Path, error.Message],
        };

        // LocalizedString converts implicitly to its Value string.
        return words;
    }

    /// <summary>
    /// Status is the default arm, so Status and any value not listed above read as the status
    /// label.
    /// </summary>
    public string SubjectOf(AssertionSubject subject) => subject switch
    {
        AssertionSubject.Header => Text["AssertionWording_Header"],
        AssertionSubject.JsonBody => Text["AssertionWording_JsonBody"],
        AssertionSubject.JsonSchema => Text["AssertionWording_JsonSchema"],
        AssertionSubject.XmlBody => Text["AssertionWording_XmlBody"],
        AssertionSubject.TextBody => Text["AssertionWording_TextBody"],
        AssertionSubject.Duration => Text["AssertionWording_Duration"],
        _ => Text["AssertionWording_Status"],
    };

    public IReadOnlyList<DropdownOption> SubjectOptions()
    {
        // Options appear in the order Enum.GetValues returns them, which is by underlying value.
        AssertionSubject[] subjects = Enum.GetValues<AssertionSubject>();
        DropdownOption[] options = new DropdownOption[subjects.Length];

        for (int i = 0; i < options.Length; i++)
        {
            // Value holds the enum name rather than the label, so a selection parses back the same
            // way in any language.
            options[i] = new DropdownOption
            {
                Value = subjects[i].ToString(),
                Label = SubjectOf(subjects[i]),
            };
        }

        return options;
    }

    public IReadOnlyList<DropdownOption> ComparisonOptions(AssertionSubject subject)
    {
        // Which comparisons a subject allows comes from AssertionRules. Labels use the
        // subject-aware overload, so under JSON Schema every option reads as "conforms".
        IReadOnlyList<AssertionComparison> comparisons = AssertionRules.ComparisonsOf(subject);
        DropdownOption[] options = new DropdownOption[comparisons.Count];

        for (int i = 0; i < options.Length; i++)
        {
            options[i] = new DropdownOption
            {
                Value = comparisons[i].ToString(),
                Label = ComparisonOf(comparisons[i], subject),
            };
        }

        return options;
    }

    /// <summary>
    /// Tradução com a voz de quem testa, por assunto: "igual" num
    /// JSON Schema não compara nada, e "diferente" lá não é o que aquele
    /// teste quer dizer (checks.md 6.1.12.18).
    /// </summary>
    public string ComparisonOf(AssertionComparison comparison, AssertionSubject subject) =>
        subject == AssertionSubject.JsonSchema
            ? Text["AssertionWording_Conforms"]
            : ComparisonOf(comparison);

    /// <summary>
    /// Equals is the default arm, so any comparison not listed above reads as equals.
    /// </summary>
    public string ComparisonOf(AssertionComparison comparison) => comparison switch
    {
        AssertionComparison.Matches => Text["AssertionWording_Matches"],
        AssertionComparison.NotContains => Text["AssertionWording_NotContains"],
        AssertionComparison.NotEquals => Text["AssertionWording_NotEquals"],
        AssertionComparison.Contains => Text["AssertionWording_Contains"],
        AssertionComparison.Exists => Text["AssertionWording_Exists"],
        AssertionComparison.NotExists => Text["AssertionWording_NotExists"],
        AssertionComparison.LessThan => Text["AssertionWording_LessThan"],
        AssertionComparison.GreaterThan => Text["AssertionWording_GreaterThan"],
        _ => Text["AssertionWording_Equals"],
    };
}
