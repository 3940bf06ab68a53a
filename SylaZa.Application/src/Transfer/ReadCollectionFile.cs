using SylaZa.Application.Requests;
using SylaZa.Application.Sending;
using SylaZa.Contracts.Transfer;
using SylaZa.Domain.Collections;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Files;

namespace SylaZa.Application.Transfer;

/// <summary>
/// Reads a file the user has been offered, without keeping anything, so the import can
/// be confirmed before the user commits to it.
/// </summary>
/// <param name="Path">The absolute path of the file.</param>
/// <param name="FetchesTheNetwork">
/// Whether recognizing the file may follow its references out over the network.
/// </param>
public sealed record ReadCollectionFile(string Path, bool FetchesTheNetwork = false)
    : IQuery<CollectionFileReading>;

/// <summary>
/// Reads and recognizes an offered file without storing anything. Network references are followed
/// only when the query asks for it.
/// </summary>
internal sealed class ReadCollectionFileHandler
    : IQueryHandler<ReadCollectionFile, CollectionFileReading>
{
    private readonly IMachineFiles _files;
    private readonly IHttpSender _sender;
    private readonly IRealPaths _paths;
    private readonly IReadOnlyList<ICollectionFileReader> _collections;
    private readonly IEnvironmentFileReader _environments;

    public ReadCollectionFileHandler(
        IMachineFiles files, IHttpSender sender, IRealPaths paths,
        IEnumerable<ICollectionFileReader> collections, IEnvironmentFileReader environments)
    {
        ArgumentNullException.ThrowIfNull(files);
        ArgumentNullException.ThrowIfNull(sender);
        ArgumentNullException.ThrowIfNull(paths);
        ArgumentNullException.ThrowIfNull(collections);
        ArgumentNullException.ThrowIfNull(environments);

        _files = files;
        _sender = sender;
        _paths = paths;
        // Copies the readers once, so the sequence is not enumerated again on every query.
        _collections = new List<ICollectionFileReader>(collections);
        _environments = environments;
    }

    public async Task<CollectionFileReading> HandleAsync(
        ReadCollectionFile query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        MachineFileReading<byte[]> read
            = await _files.ReadBytesAsync(query.Path, cancellationToken).ConfigureAwait(false);

        // A null content means the file could not be read; no recognition is tried then.
        if (read.Content is null)
            return new CollectionFileReading { Outcome = CollectionReadingOutcome.Unreadable };

        // The path and byte length are handed on so references can be resolved against the file's
        // own location and the size already read.
        ReferencedDocuments referenced
            = ReferencedDocuments.OfAFile(query.Path, read.Content.Length, query.FetchesTheNetwork,
                _files, _paths, _sender);

        // Environment files and collections go through the same recognition, so one query previews
        // either kind.
        CollectionFileReading reading = await CollectionRecognition.OfAsync(
            read.Content, referenced, _collections, _environments, cancellationToken)
            .ConfigureAwait(false);

        // A recognized collection remembers the file it was read from and a hash of the
        // bytes that were read.
        return reading.Collection is null ? reading : reading with
        {
            Collection = reading.Collection with
            {
                File = query.Path,
                DocumentHash = DocumentHashes.Of(read.Content)
            }
        };
    }
}
