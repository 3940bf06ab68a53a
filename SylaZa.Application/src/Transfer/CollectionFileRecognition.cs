/*
 * Decides what an uploaded file holds by offering its bytes to each collection reader in turn and,
 * if none recognises them, asking the environment reader whether the bytes form an environment.
 * The verdict is returned as a CollectionFileReading record. CollectionFileRequest is a collection
 * item that pairs a saved request with an optional kept response and operation text.
 */
using SylaZa.Contracts.Transfer;

namespace SylaZa.Application.Transfer;

/// <summary>
/// Result of recognising a file: when Outcome is Read, Collection holds what was read,
/// otherwise it stays null.
/// </summary>
public sealed record CollectionFileReading
{
    public required CollectionReadingOutcome Outcome { get; init; }

    public ImportedCollection? Collection { get; init; }
}

public sealed record CollectionFileRequest : CollectionFileItem
{
    public required SylaZa.Contracts.Requests.SavedRequest Request { get; init; }

    public Domain.Sending.KeptResponse? Response { get; init; }

    public string? Operation { get; init; }
}

internal static class CollectionRecognition
{
    public static async Task<CollectionFileReading> OfAsync(
        ReadOnlyMemory<byte> content,
        ReferencedDocuments documents,
        IEnumerable<ICollectionFileReader> collections,
        IEnvironmentFileReader environments,
        CancellationToken cancellationToken)
    {
        // The wrapped content is disposed when the method returns, so readers must not keep it
        // past their own call.
        using var file = new CollectionFileContent(content);
        // Readers are tried in the order given and the first non-null result wins, so reader order
        // decides which format claims an ambiguous file.
        foreach (var reader in collections)
        {
            var collection = await reader.ReadAsync(file, documents, cancellationToken).ConfigureAwait(false);
            if (collection is not null)
            {
                return new CollectionFileReading { Outcome = CollectionReadingOutcome.Read, Collection = documents.Reported(collection) };
            }
        }

        // An empty reader list or no match falls through to this check; this method itself never
        // yields an Unreadable outcome.
        return new CollectionFileReading { Outcome = environments.Read(content) is null ? CollectionReadingOutcome.NotACollection : CollectionReadingOutcome.AnEnvironment };
    }
}
