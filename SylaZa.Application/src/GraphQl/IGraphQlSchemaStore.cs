/*
 * Declares per-request GraphQL schema storage, keyed by collection and request, with removal of
 * one request's schema or of every schema in a collection.
 */
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Desktop.Projects;
using SylaZa.Domain.Requests;

namespace SylaZa.Application.GraphQl
{
    /// <summary>The GraphQL schema kept for a request.</summary>
    public interface IGraphQlSchemaStore
    {
        /// <summary>
        /// Reads the schema kept under this pair of collection and request.
        /// </summary>
        Task<StoredGraphQlSchema> ReadAsync(SavedProjectId collection, RequestId request, CancellationToken cancellationToken);

        /// <summary>
        /// Takes the same stored form that reading returns.
        /// </summary>
        Task WriteAsync(SavedProjectId collection, RequestId request, StoredGraphQlSchema schema, CancellationToken cancellationToken);

        Task RemoveAsync(SavedProjectId collection, RequestId request, CancellationToken cancellationToken);

        /// <summary>Forgets every schema kept for a collection.</summary>
        Task RemoveAllAsync(SavedProjectId collection, CancellationToken cancellationToken);
    }
}
