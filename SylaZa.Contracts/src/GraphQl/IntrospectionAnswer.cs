#nullable enable

namespace SylaZa.Contracts.GraphQl;

/// <summary>
/// Why introspection was refused, with what the server reported.
/// </summary>
public sealed record IntrospectionRefusal
{
    /// <summary>
    /// Required: every refusal names a reason, while the message, status code and reason phrase may
    /// each be absent.
    /// </summary>
    public required IntrospectionRefusalReason Reason { get; init; }

    /// <summary>An explanation fit for display.</summary>
    public string? Message { get; init; }

    /// <summary>
    /// The HTTP status the server returned, when that was the refusal.
    /// </summary>
    public int? StatusCode { get; init; }

    /// <summary>The HTTP reason phrase the server returned.</summary>
    public string? ReasonPhrase { get; init; }
}

/// <summary>
/// The answer to an introspection request, holding either the
/// decoded schema or a refusal.
/// </summary>
public sealed record IntrospectionAnswer
{
    /// <summary>
    /// Nothing in this record keeps Schema and Refusal exclusive, so readers check each.
    /// </summary>
    public GraphQlSchemaSummary? Schema { get; init; }

    public IntrospectionRefusal? Refusal { get; init; }
}
