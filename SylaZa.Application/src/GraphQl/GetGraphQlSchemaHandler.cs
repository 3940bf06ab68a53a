using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Projects;
using SylaZa.Application.Requests;
using SylaZa.Application.Schemas;
using SylaZa.Contracts.GraphQl;
using SylaZa.Domain.Requests;

namespace SylaZa.Application.GraphQl;

/// <summary>Reads the summary of the schema kept for one request.</summary>
public sealed record GetGraphQlSchema(Guid CollectionId, Guid RequestId) : IQuery<GraphQlSchemaSummary>;

/// <summary>The summary of <see cref="GraphQlSchemas.OfAsync"/>, null when nothing holds a schema for the request.</summary>
internal sealed class GetGraphQlSchemaHandler : IQueryHandler<GetGraphQlSchema, GraphQlSchemaSummary>
{
    private readonly GraphQlSchemas _schemas;

    public GetGraphQlSchemaHandler(GraphQlSchemas schemas)
    {
        ArgumentNullException.ThrowIfNull(schemas);
        _schemas = schemas;
    }

    public async Task<GraphQlSchemaSummary?> HandleAsync(GetGraphQlSchema query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // The project and request ids are wrapped in their typed forms; a request with no kept
        // schema gives null rather than an empty summary.
        var kept = await _schemas.OfAsync(new SavedProjectId(query.CollectionId), new RequestId(query.RequestId), cancellationToken).ConfigureAwait(false);
        return kept is null ? null : GraphQlTranslation.Summary(kept);
    }
}
