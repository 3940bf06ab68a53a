using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SylaZa.Application.Transfer
{
    /// <summary>Writes a collection out as a file.</summary>
    public interface ICollectionFileWriter
    {
        /// <summary>
        /// Writes the collection to the destination stream.
        /// </summary>
        Task WriteAsync(CollectionFile collection, Stream destination, CancellationToken cancellationToken);
    }
}
