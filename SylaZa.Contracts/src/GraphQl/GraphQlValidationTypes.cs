/*
 * Immutable records for a GraphQL validation problem spanning Start to End, and the line and
 * column position type shared with suggestions.
 */
using System.Collections.Generic;

namespace SylaZa.Contracts.GraphQl;

public sealed record GraphQlProblem
{
	public required GraphQlProblemKind Kind { get; init; }
	public required IReadOnlyList<string> Subjects { get; init; }
	public required GraphQlPosition Start { get; init; }
	public required GraphQlPosition End { get; init; }
	/// <summary>
	/// Left unset, this stays false.
	/// </summary>
	public bool IsWarning { get; init; }
}

public sealed record GraphQlPosition
{
	public required int Line { get; init; }
	public required int Column { get; init; }
}
