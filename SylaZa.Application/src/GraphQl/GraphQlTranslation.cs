using SylaZa.Application.Schemas;
using ContractsGithub = SylaZa.Contracts.GraphQl;
using DomainGithub = SylaZa.Domain.GraphQl;

namespace SylaZa.Application.GraphQl;

/// <summary>
/// How the GraphQL findings are shown, for the things that show them.
/// </summary>
internal static class GraphQlTranslation
{
    /// <summary>
    /// How a kept schema is described to the client.
    /// </summary>
    /// <param name="kept">The kept schema.</param>
    /// <returns>The summary.</returns>
    public static ContractsGithub.GraphQlSchemaSummary Summary(KeptSchema kept) =>
        new()
        {
            FetchedAt = kept.FetchedAt,
            TypeCount = kept.Schema.TypeCount,
        };

    /// <summary>
    /// A finding, with where it is in the body being written.
    /// </summary>
    /// <param name="diagnostic">The finding.</param>
    /// <param name="text">The body the finding's position is in.</param>
    /// <returns>The JSON-friendly finding.</returns>
    public static ContractsGithub.GraphQlProblem ToContract(
        DomainGithub.GraphQlDiagnostic diagnostic, JsonText text
    ) =>
        new()
        {
            Kind = diagnostic.Kind switch
            {
                DomainGithub.GraphQlDiagnosticKind.Syntax => ContractsGithub.GraphQlProblemKind.Syntax,
                DomainGithub.GraphQlDiagnosticKind.UnknownType => ContractsGithub.GraphQlProblemKind.UnknownType,
                DomainGithub.GraphQlDiagnosticKind.UnknownField => ContractsGithub.GraphQlProblemKind.UnknownField,
                DomainGithub.GraphQlDiagnosticKind.UnknownArgument => ContractsGithub.GraphQlProblemKind.UnknownArgument,
                DomainGithub.GraphQlDiagnosticKind.MissingArgument => ContractsGithub.GraphQlProblemKind.MissingArgument,
                DomainGithub.GraphQlDiagnosticKind.IncompatibleFragment => ContractsGithub.GraphQlProblemKind.IncompatibleFragment,
                DomainGithub.GraphQlDiagnosticKind.SelectionOnLeaf => ContractsGithub.GraphQlProblemKind.SelectionOnLeaf,
                DomainGithub.GraphQlDiagnosticKind.MissingSelection => ContractsGithub.GraphQlProblemKind.MissingSelection,
                DomainGithub.GraphQlDiagnosticKind.Deprecated => ContractsGithub.GraphQlProblemKind.Deprecated,
                DomainGithub.GraphQlDiagnosticKind.UndeclaredVariable => ContractsGithub.GraphQlProblemKind.UndeclaredVariable,
                _ => ContractsGithub.GraphQlProblemKind.UnknownFragment,
            },
            Subjects = diagnostic.Subjects,
            Start = GraphQlPlaces.PositionOf(text, diagnostic.Span.Start),
            End = GraphQlPlaces.PositionOf(
                text, Math.Max(diagnostic.Span.End, diagnostic.Span.Start + 1)
            ),
            IsWarning = diagnostic.Severity == DomainGithub.GraphQlSeverity.Warning,
        };

    /// <summary>
    /// One completion.
    /// </summary>
    /// <param name="option">The completion.</param>
    /// <returns>The JSON-friendly completion.</returns>
    public static ContractsGithub.GraphQlSuggestion ToContract(DomainGithub.GraphQlCompletionOption option) =>
        new()
        {
            Label = option.Label,
            Insert = option.Insert,
            Kind = option.Kind switch
            {
                DomainGithub.GraphQlCompletionKind.Field => ContractsGithub.GraphQlSuggestionKind.Field,
                DomainGithub.GraphQlCompletionKind.Type => ContractsGithub.GraphQlSuggestionKind.Type,
                DomainGithub.GraphQlCompletionKind.Value => ContractsGithub.GraphQlSuggestionKind.Value,
                DomainGithub.GraphQlCompletionKind.Argument => ContractsGithub.GraphQlSuggestionKind.Argument,
                _ => ContractsGithub.GraphQlSuggestionKind.Variable,
            },
            Type = option.Type,
            Description = option.Description,
            IsDeprecated = option.IsDeprecated,
        };
}
