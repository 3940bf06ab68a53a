using SylaZa.Contracts.GraphQl;
using SylaZa.Domain.GraphQl;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.GraphQl;

/// <summary>Checks a request's GraphQL query against its schema <b>offline</b> and answers what it finds as <see cref="GraphQlProblem"/>s, at their own places in the editor's text.
/// A function of the query text and the schema kept for the request, keeping nothing between.
/// The same schema as suggestions — the one <see cref="SuggestGraphQlHandler"/> reads.</summary>
public sealed record ValidateGraphQl(string? Query, Guid CollectionId, Guid RequestId) : IQuery<IReadOnlyList<GraphQlProblem>>;

internal sealed class ValidateGraphQlHandler : IQueryHandler<ValidateGraphQl, IReadOnlyList<GraphQlProblem>> {
	private readonly GraphQlSchemas _schemas;
	private readonly IGraphQlReader _reader;

	public ValidateGraphQlHandler(GraphQlSchemas schemas, IGraphQlReader reader) {
		ArgumentNullException.ThrowIfNull(schemas);
		ArgumentNullException.ThrowIfNull(reader);

		_schemas = schemas;
		_reader = reader;
	}

	/// <summary>
	/// Answers an empty list, never null, when the query is blank or no schema is kept: nothing to
	/// check is reported as no problems.
	/// </summary>
	public async Task<IReadOnlyList<GraphQlProblem>> HandleAsync(ValidateGraphQl query, CancellationToken cancellationToken) {
		ArgumentNullException.ThrowIfNull(query);
		ArgumentNullException.ThrowIfNull(query.Query);

		// A blank or whitespace-only query skips the schema lookup entirely, so an empty editor
		// costs no read of the kept schema.
		KeptSchema? kept = string.IsNullOrWhiteSpace(query.Query)
			? null
			: await _schemas.OfAsync(new SavedProjectId(query.CollectionId), new RequestId(query.RequestId), cancellationToken).ConfigureAwait(false);

		if (kept is null) return [];

		var text = new Schemas.JsonText(query.Query);

		// Each diagnostic is placed through the query's own JsonText, so its range lands in the
		// editor's positions rather than raw offsets.
		return [.. GraphQlValidation.Validate(_reader.Read(query.Query), kept.Schema)
			.Select(diagnostic => GraphQlTranslation.ToContract(diagnostic, text))];
	}
}
