using System.Text.Json;

namespace SylaZa.Infrastructure.Collections;

/// <summary>
/// A small JSON file written whole: first to a temporary beside it, then moved into place, so a
/// reader finds the old file or the new one and never half of one.
/// </summary>
internal static class AtomicJsonFile
{
    /// <summary>Writes <paramref name="value"/> to <paramref name="path"/>.</summary>
    /// <param name="path">The file.</param>
    /// <param name="value">What the file holds.</param>
    /// <param name="options">How the value is written.</param>
    /// <param name="putInPlace">Moves the written temporary (first argument) over the file (second).</param>
    /// <param name="cancellationToken">Stops the write; the file is then left as it was.</param>
    public static async Task WriteAsync<T>(
        string path,
        T value,
        JsonSerializerOptions options,
        Action<string, string> putInPlace,
        CancellationToken cancellationToken)
    {
        // The temporary is in the file's own folder, so the move never crosses a volume.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        string temporary = $"{path}.{Guid.NewGuid():N}.tmp";
        try
        {
            FileStream stream = new(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096, FileOptions.Asynchronous);
            await using (stream.ConfigureAwait(false))
            {
                await JsonSerializer.SerializeAsync(stream, value, options, cancellationToken).ConfigureAwait(false);
            }

            putInPlace(temporary, path);
        }
        finally
        {
            // After the move the temporary is gone and this does nothing; after a failed or
            // cancelled write it removes the partial file.
            File.Delete(temporary);
        }
    }
}
