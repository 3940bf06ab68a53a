/*
 * Turns the GraphQL core's findings into editor items. Problems become CodeProblem entries with a
 * severity, a localized message and a start-to-end range. Suggestions become completion options
 * anchored at the suggestions' start. The list methods map each element through the single-item
 * methods, so output order and length match the input. Message wording comes from resources keyed
 * by problem kind, with the core's subject names passed as format arguments.
 */
using SylaZa.Contracts.GraphQl;
using Jalronor.Sdk.Ui.Components.Editor;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Requests;

/// <summary>
/// The GraphQL core's reading translated for the GraphQL editor. The core says
/// which problem and which names; the words belong to the application.
/// </summary>
public sealed class GraphQlWording(IStringLocalizer<GraphQlWording> text)
{
    /// <summary>
    /// Null is refused here so every later lookup can rely on a localizer.
    /// </summary>
    private IStringLocalizer<GraphQlWording> Text { get; } = text ?? throw new ArgumentNullException(nameof(text));

    /// <summary>
    /// Severity has two outcomes: a warning flag gives Warning, and anything else gives Error.
    /// Start and end line and column are copied unchanged from the core's range.
    /// </summary>
    public CodeProblem ProblemOf(GraphQlProblem problem)
    {
        ArgumentNullException.ThrowIfNull(problem);
        return new CodeProblem
        {
            Severity = problem.IsWarning ? CodeProblemSeverity.Warning : CodeProblemSeverity.Error,
            Message = MessageOf(problem),
            Line = problem.Start.Line,
            Column = problem.Start.Column,
            EndLine = problem.End.Line,
            EndColumn = problem.End.Column
        };
    }

    public CodeCompletionOption OptionOf(GraphQlSuggestion suggestion)
    {
        ArgumentNullException.ThrowIfNull(suggestion);
        // The detail is assembled from the type, a localized deprecation marker when the
        // suggestion is deprecated, and the description, joined with a localized separator. For a
        // suggestion that is not deprecated, the marker slot is passed as null.
        var detail = SchemaWording.Joined(Text["GraphQlWording_DetailSeparator"].Value, suggestion.Type, suggestion.IsDeprecated ? Text["GraphQlWording_Deprecated"].Value : null, suggestion.Description);
        return new CodeCompletionOption
        {
            Label = suggestion.Label,
            Insert = suggestion.Insert,
            Detail = detail,
            IsValue = suggestion.Kind == GraphQlSuggestionKind.Value
        };
    }

    /// <summary>
    /// Builds an array the same length as the input, so an empty list yields an empty result and
    /// entry i of the result comes from entry i of the input.
    /// </summary>
    public IReadOnlyList<CodeProblem> ProblemsOf(IReadOnlyList<GraphQlProblem> problems)
    {
        ArgumentNullException.ThrowIfNull(problems);
        var result = new CodeProblem[problems.Count];
        for (var index = 0; index < problems.Count; index++)
            result[index] = ProblemOf(problems[index]);
        return result;
    }

    public CodeCompletion CompletionOf(GraphQlSuggestions suggested)
    {
        ArgumentNullException.ThrowIfNull(suggested);
        // Options keep the core's order, and the whole completion is placed at the suggestions'
        // start line and column.
        var options = new CodeCompletionOption[suggested.Options.Count];
        for (var index = 0; index < options.Length; index++)
            options[index] = OptionOf(suggested.Options[index]);
        return new CodeCompletion
        {
            Line = suggested.Start.Line,
            Column = suggested.Start.Column,
            Options = options
        };
    }

    private string MessageOf(GraphQlProblem problem)
    {
        IReadOnlyList<string> subjects = problem.Subjects;

        // Missing subjects read as empty strings, so a problem with fewer subjects than its
        // message expects still formats. For example, a MissingArgument with two subjects gets an
        // empty third argument.
        string At(int index) => index < subjects.Count ? subjects[index] : string.Empty;

        LocalizedString message;
        switch (problem.Kind)
        {
        case GraphQlProblemKind.Syntax:
            message = Text["GraphQlWording_Syntax", At(0)];
            break;
        case GraphQlProblemKind.UnknownField:
            message = Text["GraphQlWording_UnknownField", At(0), At(1)];
            break;
        case GraphQlProblemKind.UnknownArgument:
            message = Text["GraphQlWording_UnknownArgument", At(0), At(1)];
            break;
        case GraphQlProblemKind.MissingArgument:
            message = Text["GraphQlWording_MissingArgument", At(0), At(1), At(2)];
            break;
        case GraphQlProblemKind.SelectionOnLeaf:
            message = Text["GraphQlWording_SelectionOnLeaf", At(0), At(1)];
            break;
        case GraphQlProblemKind.MissingSelection:
            message = Text["GraphQlWording_MissingSelection", At(0), At(1)];
            break;
        case GraphQlProblemKind.IncompatibleFragment:
            message = Text["GraphQlWording_IncompatibleFragment", At(0), At(1)];
            break;
        case GraphQlProblemKind.UndeclaredVariable:
            message = Text["GraphQlWording_UndeclaredVariable", At(0)];
            break;
        case GraphQlProblemKind.Deprecated:
            // With two or more subjects, the second is passed as the reason. With one or none,
            // only the first is used.
            if (subjects.Count > 1)
                message = Text["GraphQlWording_DeprecatedBecause", At(0), At(1)];
            else
                message = Text["GraphQlWording_DeprecatedField", At(0)];
            break;
        case GraphQlProblemKind.UnknownType:
            message = Text["GraphQlWording_UnknownType", At(0)];
            break;
        // Any kind not listed above, not only an unknown fragment, falls here and is worded as an
        // unknown fragment.
        default:
            message = Text["GraphQlWording_UnknownFragment", At(0)];
            break;
        }
        return message;
    }
}
