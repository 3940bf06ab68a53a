/*
 * Describes one finding about a GraphQL document: its kind, subject names, source span and
 * severity.
 */
namespace SylaZa.Domain.GraphQl;

public sealed record GraphQlDiagnostic
{
    public required GraphQlDiagnosticKind Kind { get; init; }

    public required IReadOnlyList<string> Subjects { get; init; }

    public required GraphQlSpan Span { get; init; }

    public GraphQlSeverity Severity { get; init; }
}
