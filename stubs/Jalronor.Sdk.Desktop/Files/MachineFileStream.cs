// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Files), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Files;

/// <summary>A file opened for reading, with the size it had when opened.</summary>
public sealed class MachineFileStream(Stream content, long length) : IAsyncDisposable, IDisposable
{
    /// <summary>The file's bytes, read from the start.</summary>
    public Stream Content { get; } = content ?? throw new ArgumentNullException(nameof(content));

    /// <summary>The file's size in bytes when it was opened.</summary>
    public long Length { get; } = length;

    public ValueTask DisposeAsync() => Content.DisposeAsync();

    public void Dispose() => Content.Dispose();
}
