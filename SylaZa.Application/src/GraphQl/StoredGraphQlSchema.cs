using System;

namespace SylaZa.Application.GraphQl;

/// <summary>
/// The introspection answer kept for one request, with when it was read.
/// </summary>
public sealed record StoredGraphQlSchema
{
    /// <summary>
    /// The answer, kept as it came.
    /// </summary>
    public required string Introspection { get; init; }

    /// <summary>
    /// When it was read.
    /// </summary>
    public required DateTimeOffset FetchedAt { get; init; }
}
