namespace SylaZa.Application.Transfer;

/// <summary>Reads one collection file format into the one representation every
/// importer and exporter meets; one reader per format, tried in turn. A null
/// result means <i>this</i> format does not apply.</summary>
public interface ICollectionFileReader
{
    /// <summary>
    /// Returns null when the content is not this reader's format, so the next reader can be tried.
    /// </summary>
    ImportedCollection? Read(CollectionFileContent content);

    /// <summary>Reads the format with the external references inside it
    /// resolvable through <see cref="ReferencedDocuments"/>. The default
    /// ignores references — a reader needing none — and a reader that does
    /// overrides this.</summary>
    public Task<ImportedCollection?> ReadAsync(
        CollectionFileContent content, ReferencedDocuments documents,
        CancellationToken cancellationToken) =>
        Task.FromResult(Read(content));
}
