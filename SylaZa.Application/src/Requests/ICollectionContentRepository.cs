using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Desktop.Projects;
using SylaZa.Domain.Requests;

namespace SylaZa.Application.Requests
{
    /// <summary>Reads and saves a collection's content.</summary>
    public interface ICollectionContentRepository
    {
        /// <summary>What's kept of a collection's content.</summary>
        Task<StoredContent> ReadAsync(SavedProjectId collection, CancellationToken cancellationToken);

        /// <summary>
        /// Keeps a collection's content; the collection it belongs to comes from the content
        /// itself.
        /// </summary>
        Task SaveAsync(CollectionContent content, CancellationToken cancellationToken);

        /// <summary>Forgets a collection's content.</summary>
        Task RemoveAsync(SavedProjectId collection, CancellationToken cancellationToken);
    }
}
