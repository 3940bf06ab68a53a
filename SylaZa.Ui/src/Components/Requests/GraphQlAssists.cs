using SylaZa.Contracts.GraphQl;

namespace SylaZa.Ui.Components.Requests;

/// <summary>
/// The GraphQL editor's assists, each a round trip against a request the editor
/// owns: loading the schema, fetching it anew, checking an operation
/// against it, and offering the names the schema takes at a position.
/// </summary>
public sealed record GraphQlAssists
{
    /// <summary>The request the schema rides: its endpoint and headers are the
    /// server's, not the operation's, so they answer for this request's.</summary>
    public required Guid Request { get; init; }

    /// <summary>Loads the schema already read for this request.</summary>
    public required Func<CancellationToken, Task<GraphQlSchemaSummary>> Load { get; init; }

    /// <summary>Reads the schema anew from the server. An introspection that answers
    /// with nothing readable is an answer, not a failure.</summary>
    public required Func<CancellationToken, Task<IntrospectionAnswer>> Fetch { get; init; }

    /// <summary>What the schema makes of an operation the person is writing — the
    /// problems found in it, each with where to stand.</summary>
    public required Func<string, CancellationToken, Task<IReadOnlyList<GraphQlProblem>>> Validate { get; init; }

    /// <summary>What the schema takes at a position in an operation — the names
    /// finishing the place already written.</summary>
    public required Func<string, GraphQlPosition, CancellationToken, Task<GraphQlSuggestions>> Suggest { get; init; }

    /// <summary>What the schema takes where the operation asks for variables, given
    /// what the person has already typed into them.</summary>
    public required Func<string, GraphQlPosition, string, CancellationToken, Task<GraphQlSuggestions>> SuggestVariables { get; init; }
}
