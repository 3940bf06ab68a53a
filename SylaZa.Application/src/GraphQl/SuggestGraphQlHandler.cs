using SylaZa.Contracts.GraphQl;
using SylaZa.Domain.GraphQl;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Application.Handlers;

namespace SylaZa.Application.GraphQl;

/// <summary>Answers the suggestions of the query at a position: the fields or types the request's kept schema offers there.
/// A function of the query text and of the schema kept for the request; nothing when no schema is kept or nothing fits.</summary>
internal sealed class SuggestGraphQlHandler : IQueryHandler<SuggestGraphQl, GraphQlSuggestions> {
	private readonly GraphQlSchemas _schemas;
	private readonly IGraphQlReader _reader;

	public SuggestGraphQlHandler(GraphQlSchemas schemas, IGraphQlReader reader) {
		ArgumentNullException.ThrowIfNull(schemas);
		ArgumentNullException.ThrowIfNull(reader);

		_schemas = schemas;
		_reader = reader;
	}

	/// <summary>
	/// Answers null, not an empty list, both when no schema is kept and when nothing fits at the
	/// position, so the editor treats either as no suggestions.
	/// </summary>
	public async Task<GraphQlSuggestions?> HandleAsync(SuggestGraphQl query, CancellationToken cancellationToken) {
		ArgumentNullException.ThrowIfNull(query);
		ArgumentNullException.ThrowIfNull(query.Query);
		ArgumentNullException.ThrowIfNull(query.At);

		KeptSchema? kept = await _schemas.OfAsync(new SavedProjectId(query.CollectionId), new RequestId(query.RequestId), cancellationToken)
			.ConfigureAwait(false);

		if (kept is null) return null;

		var text = new Schemas.JsonText(query.Query);
		// Tokens and offset come from the same query text, so the completion's start is an offset
		// into it and maps back through the same JsonText.
		GraphQlCompletion? completion = GraphQlCompletions.At(query.Query, _reader.Tokens(query.Query), GraphQlPlaces.OffsetOf(text, query.At), kept.Schema);

		// Start is where the editor replaces from: the beginning of the word being typed, not the
		// cursor itself.
		return completion is null
			? null
			: new GraphQlSuggestions {
				Start = GraphQlPlaces.PositionOf(text, completion.Start),
				Options = [.. completion.Options.Select(GraphQlTranslation.ToContract)],
			};
	}
}
