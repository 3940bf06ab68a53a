using SylaZa.Contracts.Schemas;
using Jalronor.Sdk.Ui.Components.Editor;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Requests;

/// <summary>The wording of what a draft body asks of its schema. It turns a body diagnostic or a
/// suggestion into what the editor shows: a problem for a diagnostic and a completion option for
/// a suggestion, every sentence read off the localization by key.</summary>
public sealed class SchemaWording {

    /// <summary>Creates the wording over the localization its sentences are read from.</summary>
    /// <param name="text">The localization the wording is read from. Required.</param>
    /// <exception cref="ArgumentNullException"><paramref name="text" /> is <see langword="null" />.</exception>
    public SchemaWording(IStringLocalizer<SchemaWording> text) {
        // Checked here so a missing localization fails at construction rather than on the first
        // message worded.
        ArgumentNullException.ThrowIfNull(text);
        Text = text;
    }

    /// <summary>The localization the wording is read from.</summary>
    private IStringLocalizer<SchemaWording> Text { get; }

    /// <summary>The problem the editor marks where the facts of one diagnostic stand.</summary>
    /// <param name="diagnostic">The fact to word. Required.</param>
    /// <returns>The problem, whose message is the wording of the fact's kind and subjects and whose
    /// span is the fact's own, <see cref="CodeProblemSeverity.Warning" /> for a warning and
    /// <see cref="CodeProblemSeverity.Error" /> otherwise.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="diagnostic" /> is
    /// <see langword="null" />.</exception>
    public CodeProblem ProblemOf(BodyDiagnostic diagnostic) {
        ArgumentNullException.ThrowIfNull(diagnostic);
        return new() {
            Severity = diagnostic.Severity == BodyDiagnosticSeverity.Warning ? CodeProblemSeverity.Warning : CodeProblemSeverity.Error,
            Message = MessageOf(diagnostic),
            Line = diagnostic.Start.Line,
            Column = diagnostic.Start.Column,
            EndLine = diagnostic.End.Line,
            EndColumn = diagnostic.End.Column,
        };
    }

    /// <summary>One option of the completion list the editor pops: the suggestion's label and
    /// insert text, and a detail made of its type, whether it is required and its description.</summary>
    /// <param name="suggestion">The suggestion to word. Required.</param>
    /// <returns>The option, whose <see cref="CodeCompletionOption.Detail" /> is
    /// <see langword="null" /> where none of those parts is said.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="suggestion" /> is
    /// <see langword="null" />.</exception>
    public CodeCompletionOption OptionOf(BodySuggestion suggestion) {
        ArgumentNullException.ThrowIfNull(suggestion);
        var detail = Joined(
            Text["SchemaWording_DetailSeparator"].Value,
            suggestion.Type,
            suggestion.Required ? Text["SchemaWording_Required"].Value : null,
            suggestion.Description);
        return new() {
            Label = suggestion.Label, Insert = suggestion.Insert, Detail = detail, IsValue = suggestion.IsValue,
        };
    }

    /// <summary>Several facts' problems, <paramref name="diagnostics" />'s order kept.</summary>
    /// <param name="diagnostics">The facts. Required, and may be empty.</param>
    /// <returns>Their problems, one out of each.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="diagnostics" /> is <see langword="null" />.</exception>
    public IReadOnlyList<CodeProblem> ProblemsOf(IReadOnlyList<BodyDiagnostic> diagnostics) {
        ArgumentNullException.ThrowIfNull(diagnostics);
        var problems = new CodeProblem[diagnostics.Count];
        // A null entry reaches ProblemOf and throws ArgumentNullException, so this list must hold
        // no nulls even though ProblemsOfTheSchema tolerates them.
        for (var index = 0; index < diagnostics.Count; index++) problems[index] = ProblemOf(diagnostics[index]);
        return problems;
    }

    /// <summary>The problems of the facts marked as a schema's, a
    /// <see cref="BodyDiagnosticKind.SchemaNotJson" /> fact and a missing one left out.</summary>
    /// <param name="diagnostics">The facts. Required, and may be empty.</param>
    /// <returns>Their problems, one out of each fact kept, empty where none is kept.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="diagnostics" /> is <see langword="null" />.</exception>
    public IReadOnlyList<CodeProblem> ProblemsOfTheSchema(IReadOnlyList<BodyDiagnostic> diagnostics) {
        ArgumentNullException.ThrowIfNull(diagnostics);
        var problems = new List<CodeProblem>();
        foreach (var diagnostic in diagnostics)
            if (diagnostic is not null && diagnostic.InSchema && diagnostic.Kind != BodyDiagnosticKind.SchemaNotJson) problems.Add(ProblemOf(diagnostic));
        return problems;
    }

    /// <summary>What the editor pops for the suggestions, anchored where they would be written.</summary>
    /// <param name="suggested">What the schema suggested and where from it would be written. Required.</param>
    /// <returns>The completion, one option for a suggestion out of each.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="suggested" /> is <see langword="null" />.</exception>
    public CodeCompletion CompletionOf(BodySuggestions suggested) {
        ArgumentNullException.ThrowIfNull(suggested);
        var options = new CodeCompletionOption[suggested.Options.Count];
        // Options keep the order of the suggestions, and the completion is anchored at where they
        // would be written, not at each option.
        for (var index = 0; index < options.Length; index++) options[index] = OptionOf(suggested.Options[index]);
        return new() { Line = suggested.Start.Line, Column = suggested.Start.Column, Options = options };
    }

    /// <summary>Whether at least one of the facts is marked by <see cref="BodyDiagnostic.InSchema" />.</summary>
    /// <param name="diagnostics">The facts. Required, and may be empty.</param>
    /// <returns><see langword="true" /> where any fact is marked as a schema's; <see langword="false" />
    /// otherwise, including when there are no facts.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="diagnostics" /> is <see langword="null" />.</exception>
    public static bool AnyInSchema(IReadOnlyList<BodyDiagnostic> diagnostics) {
        ArgumentNullException.ThrowIfNull(diagnostics);
        // Unlike ProblemsOfTheSchema, a null entry is not skipped and throws
        // NullReferenceException here.
        foreach (var diagnostic in diagnostics)
            if (diagnostic.InSchema) return true;
        return false;
    }

    /// <summary>The parts that are said, in order and joined by <paramref name="separator" />, a
    /// part that is empty or blank left out.</summary>
    /// <param name="separator">What stands between the parts. Required.</param>
    /// <param name="first">What stands first.</param>
    /// <param name="second">What stands second.</param>
    /// <param name="third">What stands last.</param>
    /// <returns>The joined parts, <see langword="null" /> where none of them was said.</returns>
    internal static string? Joined(string separator, string? first, string? second, string? third) {
        var joined = string.Empty;
        // A span over the three parts avoids allocating an array for every option worded.
        ReadOnlySpan<string?> parts = [first, second, third];
        foreach (var part in parts) {
            // A blank part is dropped as well as a null one, so whitespace-only descriptions do
            // not leave a dangling separator.
            if (string.IsNullOrWhiteSpace(part)) continue;
            // Joining by concatenation keeps the separator only between said parts, with none
            // leading or trailing; for "string", null and "A name" with " · " the result is
            // "string · A name".
            joined = joined.Length == 0 ? part : joined + separator + part;
        }

        // Null rather than an empty string, so an option with nothing to say carries no detail at
        // all.
        return joined.Length == 0 ? null : joined;
    }

    /// <summary>The sentence one fact is worded into, picked by its kind and filled with its
    /// subjects; a kind with no subjects to name falls back to the sentence around the fact's own
    /// message.</summary>
    /// <param name="diagnostic">The fact. Required.</param>
    /// <returns>Its message.</returns>
    private string MessageOf(BodyDiagnostic diagnostic) {
        var subjects = diagnostic.Subjects;
        // Computed once for every kind, so the single-subject sentences below never index an empty
        // list; the empty string is never used, since each of those arms checks the count first.
        var first = subjects.Count > 0 ? subjects[0] : string.Empty;
        // Message is a string and converts from LocalizedString implicitly; a missing key yields
        // the key name itself rather than throwing, so a typo here shows the raw key in the
        // editor.
        return diagnostic.Kind switch {
            BodyDiagnosticKind.Required => subjects.Count switch {
                0 => Text["SchemaWording_Other", diagnostic.Message],
                1 => Text["SchemaWording_Required_One", Quoted(subjects)],
                _ => Text["SchemaWording_Required_Many", Quoted(subjects)],
            },
            BodyDiagnosticKind.Type => subjects.Count > 0
                ? Text["SchemaWording_Type", string.Join(" | ", subjects), diagnostic.Received ?? string.Empty] : Text["SchemaWording_Other", diagnostic.Message],
            BodyDiagnosticKind.Enum => subjects.Count > 0 ? Text["SchemaWording_Enum", string.Join(", ", subjects)] : Text["SchemaWording_Other", diagnostic.Message],
            BodyDiagnosticKind.Const => subjects.Count > 0 ? Text["SchemaWording_Const", first] : Text["SchemaWording_Other", diagnostic.Message],
            BodyDiagnosticKind.AdditionalProperty => subjects.Count > 0 ? Text["SchemaWording_AdditionalProperty", first] : Text["SchemaWording_Other", diagnostic.Message],
            BodyDiagnosticKind.Minimum => subjects.Count > 0 ? Text["SchemaWording_Minimum", first] : Text["SchemaWording_Other", diagnostic.Message],
            BodyDiagnosticKind.Maximum => subjects.Count > 0 ? Text["SchemaWording_Maximum", first] : Text["SchemaWording_Other", diagnostic.Message],
            BodyDiagnosticKind.MinLength => subjects.Count > 0 ? Text["SchemaWording_MinLength", first] : Text["SchemaWording_Other", diagnostic.Message],
            BodyDiagnosticKind.MaxLength => subjects.Count > 0 ? Text["SchemaWording_MaxLength", first] : Text["SchemaWording_Other", diagnostic.Message],
            BodyDiagnosticKind.Pattern => subjects.Count > 0 ? Text["SchemaWording_Pattern", first] : Text["SchemaWording_Other", diagnostic.Message],
            BodyDiagnosticKind.SchemaNotJson => Text["SchemaWording_SchemaNotJson"],
            BodyDiagnosticKind.InvalidSchema => Text["SchemaWording_InvalidSchema", diagnostic.Message],
            _ => Text["SchemaWording_Other", diagnostic.Message],
        };
    }

    /// <summary>The names, each in double quotes.</summary>
    /// <param name="names">The names to quote.</param>
    /// <returns>The quoted names, in their order and separated by commas.</returns>
    private static string Quoted(IEnumerable<string> names) => string.Join(", ", names.Select(name => "\"" + name + "\""));
}
