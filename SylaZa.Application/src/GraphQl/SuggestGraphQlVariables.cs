using SylaZa.Contracts.GraphQl;
using SylaZa.Domain.GraphQl;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.GraphQl;

/// <summary>Suggests the keys a request's JSON variables haven't written yet: the variables its query declares,
/// each a property, once the cursor stands at a key of the top-level object. Offline — only the query's and the variables' own text.</summary>
public sealed record SuggestGraphQlVariables(string? Variables, GraphQlPosition? At, string? Query) : IQuery<GraphQlSuggestions>;

/// <summary>How <see cref="SuggestGraphQlVariables"/> is kept: the JSON cursor finds the object and its keys,
/// the GraphQL grammar's tokens the variables the query declares, and <see cref="GraphQlPlaces"/> speaks the editor&apos;s positions.</summary>
internal sealed class SuggestGraphQlVariablesHandler : IQueryHandler<SuggestGraphQlVariables, GraphQlSuggestions> {
	private readonly IGraphQlReader _reader;

	public SuggestGraphQlVariablesHandler(IGraphQlReader reader) {
		ArgumentNullException.ThrowIfNull(reader);
		_reader = reader;
	}

	public Task<GraphQlSuggestions?> HandleAsync(SuggestGraphQlVariables query, CancellationToken cancellationToken) {
		ArgumentNullException.ThrowIfNull(query);
		ArgumentNullException.ThrowIfNull(query.Variables);
		ArgumentNullException.ThrowIfNull(query.Query);
		ArgumentNullException.ThrowIfNull(query.At);

		return Task.FromResult(Suggested(query));
	}

	private GraphQlSuggestions? Suggested(SuggestGraphQlVariables query) {
		var text = new Schemas.JsonText(query.Variables!);
		// Declared variables are read from the query's tokens alone, so this works without any
		// kept schema.
		GraphQlVariableDefinition[] declared = [.. GraphQlCompletions.DeclaredVariables(_reader.Tokens(query.Query!))];
		// With no declared variables there is nothing to suggest, so the variables text is never
		// walked.
		Schemas.JsonCursor? cursor = declared.Length is 0
			? null
			: Schemas.JsonCursor.At(query.Variables!, GraphQlPlaces.OffsetOf(text, query.At!));

		// Only a key position of the top-level object qualifies: a value, or a key inside a nested
		// object, has an empty path only at the top, so anything else answers null.
		if (cursor is null or { IsValue: true } or { Path: not [] }) return null;

		// A variable already written as a key is dropped, so "{"id": 1, |}" against $id and $limit
		// offers only limit.
		List<GraphQlSuggestion> suggestions = [.. declared
			.Where(variable => !cursor.Written.Contains(variable.Name))
			.Select(variable => new GraphQlSuggestion {
				Label = variable.Name,
				Insert = Application.Schemas.SuggestPropertiesHandler.KeyWritten(variable.Name, cursor),
				Kind = GraphQlSuggestionKind.Variable,
				Type = variable.Type,
			})];

		// An empty list becomes null, so an object already holding every declared variable yields
		// no popup.
		return suggestions.Count is 0
			? null
			: new GraphQlSuggestions {
				Start = GraphQlPlaces.PositionOf(text, cursor.Start),
				Options = suggestions,
			};
	}
}
