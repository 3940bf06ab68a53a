/*
 * Immutable records for a fetched GraphQL schema summary and a set of completion suggestions that
 * share one start position.
 */
using System;
using System.Collections.Generic;

namespace SylaZa.Contracts.GraphQl;

public sealed record GraphQlSchemaSummary
{
	public required DateTimeOffset FetchedAt { get; init; }
	public required int TypeCount { get; init; }
}

public sealed record GraphQlSuggestions
{
	public required GraphQlPosition Start { get; init; }
	public required IReadOnlyList<GraphQlSuggestion> Options { get; init; }
}

public sealed record GraphQlSuggestion
{
	public required string Label { get; init; }
	public required string Insert { get; init; }
	public required GraphQlSuggestionKind Kind { get; init; }
	/// <summary>
	/// Type and Description may be left unset and then stay null, while IsDeprecated stays false
	/// unless set.
	/// </summary>
	public string? Type { get; init; }
	public string? Description { get; init; }
	public bool IsDeprecated { get; init; }
}
