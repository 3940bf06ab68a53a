using SylaZa.Application.Schemas;
using ContractsGraphQl = SylaZa.Contracts.GraphQl;
using DomainGraphQl = SylaZa.Domain.GraphQl;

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
    public static ContractsGraphQl.GraphQlSchemaSummary Summary(KeptSchema kept) =>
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
    public static ContractsGraphQl.GraphQlProblem ToContract(
        DomainGraphQl.GraphQlDiagnostic diagnostic, JsonText text
    ) =>
        new()
        {
            Kind = diagnostic.Kind switch
            {
                DomainGraphQl.GraphQlDiagnosticKind.Syntax => ContractsGraphQl.GraphQlProblemKind.Syntax,
                DomainGraphQl.GraphQlDiagnosticKind.UnknownType => ContractsGraphQl.GraphQlProblemKind.UnknownType,
                DomainGraphQl.GraphQlDiagnosticKind.UnknownField => ContractsGraphQl.GraphQlProblemKind.UnknownField,
                DomainGraphQl.GraphQlDiagnosticKind.UnknownArgument => ContractsGraphQl.GraphQlProblemKind.UnknownArgument,
                DomainGraphQl.GraphQlDiagnosticKind.MissingArgument => ContractsGraphQl.GraphQlProblemKind.MissingArgument,
                DomainGraphQl.GraphQlDiagnosticKind.IncompatibleFragment => ContractsGraphQl.GraphQlProblemKind.IncompatibleFragment,
                DomainGraphQl.GraphQlDiagnosticKind.SelectionOnLeaf => ContractsGraphQl.GraphQlProblemKind.SelectionOnLeaf,
                DomainGraphQl.GraphQlDiagnosticKind.MissingSelection => ContractsGraphQl.GraphQlProblemKind.MissingSelection,
                DomainGraphQl.GraphQlDiagnosticKind.Deprecated => ContractsGraphQl.GraphQlProblemKind.Deprecated,
                DomainGraphQl.GraphQlDiagnosticKind.UndeclaredVariable => ContractsGraphQl.GraphQlProblemKind.UndeclaredVariable,
                _ => ContractsGraphQl.GraphQlProblemKind.UnknownFragment,
            },
            Subjects = diagnostic.Subjects,
            Start = GraphQlPlaces.PositionOf(text, diagnostic.Span.Start),
            End = GraphQlPlaces.PositionOf(
                text, Math.Max(diagnostic.Span.End, diagnostic.Span.Start + 1)
            ),
            IsWarning = diagnostic.Severity == DomainGraphQl.GraphQlSeverity.Warning,
        };

    /// <summary>
    /// One completion.
    /// </summary>
    /// <param name="option">The completion.</param>
    /// <returns>The JSON-friendly completion.</returns>
    public static ContractsGraphQl.GraphQlSuggestion ToContract(DomainGraphQl.GraphQlCompletionOption option) =>
        new()
        {
            Label = option.Label,
            Insert = option.Insert,
            Kind = option.Kind switch
            {
                DomainGraphQl.GraphQlCompletionKind.Field => ContractsGraphQl.GraphQlSuggestionKind.Field,
                DomainGraphQl.GraphQlCompletionKind.Type => ContractsGraphQl.GraphQlSuggestionKind.Type,
                DomainGraphQl.GraphQlCompletionKind.Value => ContractsGraphQl.GraphQlSuggestionKind.Value,
                DomainGraphQl.GraphQlCompletionKind.Argument => ContractsGraphQl.GraphQlSuggestionKind.Argument,
                _ => ContractsGraphQl.GraphQlSuggestionKind.Variable,
            },
            Type = option.Type,
            Description = option.Description,
            IsDeprecated = option.IsDeprecated,
        };
}
