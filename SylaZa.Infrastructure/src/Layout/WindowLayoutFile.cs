using System.Text.Json;
using SylaZa.Application.Layout;
using SylaZa.Domain.Layout;
using SylaZa.Infrastructure.Collections;
using Jalronor.Sdk.Desktop.Storage;

namespace SylaZa.Infrastructure.Layout;

/// <summary>
/// The saved window layout, in one small file in the app-data folder.
/// </summary>
/// <remarks>
/// <para>
/// Reading it never fails: a missing, empty, unreadable or nonsensical file 
/// is simply the first-launch layout. A window that persisted two million sidebar pixels or a 
/// zero-height response pane must not make the application fail to open, nor must a stale file left by an
/// older build.
/// </para>
/// <para>
/// Values are <b>clamped</b> by <see cref="WindowLayout.Restore"/> before they are 
/// trusted.
/// </para>
/// </remarks>
public sealed class WindowLayoutFile : IWindowLayoutRepository
{
    /// <summary>
    /// The name of the layout file, <c>layout.json</c>.
    /// </summary>
    public const string FileName = "layout.json";

    /// <summary>
    /// Reading uses these same options, so the camelCase names written here are the names read
    /// back.
    /// </summary>
    private static readonly JsonSerializerOptions Written = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private readonly IAppDataFolder _folder;
    private readonly Action<string, string> _putInPlace;
    /// <summary>
    /// Serializes reads and saves in this instance, so two saves never move files into place at
    /// once and a read never overlaps a save.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>Moves each written file into place with <see cref="File.Move(string, string, bool)"/>, overwriting the previous one.</summary>
    public WindowLayoutFile(IAppDataFolder folder) : this(folder, (temporary, file) => File.Move(temporary, file, overwrite: true)) { }

    /// <summary>Owns the folder and how bytes are moved into place; nothing else is reachable, which is the whole of its power over the disk.</summary>
    /// <remarks>
    /// Kept <b>internal</b> so that the tests, through <c>InternalsVisibleTo</c>, can replace how a written
    /// file is moved into place.
    /// </remarks>
    internal WindowLayoutFile(IAppDataFolder folder, Action<string, string> putInPlace)
    {
        ArgumentNullException.ThrowIfNull(folder);
        ArgumentNullException.ThrowIfNull(putInPlace);
        _folder = folder;
        _putInPlace = putInPlace;
    }

    private string ThePath => Path.Combine(_folder.Path, FileName);

    /// <inheritdoc />
    public async Task<WindowLayout> ReadAsync(CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // No file is the first launch, not an error.
            if (!File.Exists(ThePath))
            {
                return WindowLayout.Default;
            }

            string content;
            try
            {
                content = await File.ReadAllTextAsync(ThePath, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                // A locked or inaccessible file is unreadable, so it gives the first-launch layout.
                return WindowLayout.Default;
            }
            // Unparsable JSON and a literal null both give the first-launch layout.
            return Parsed(content) ?? WindowLayout.Default;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <inheritdoc />
    public async Task SaveAsync(WindowLayout layout, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(layout);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var record = new WindowLayoutRecord
            {
                CollectionWidth = layout.CollectionWidth,
                ResponseShare = layout.ResponseShare,
            };

            await AtomicJsonFile
                .WriteAsync(ThePath, record, Written, _putInPlace, cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    private static WindowLayout? Parsed(string content)
    {
        WindowLayoutRecord? record;
        try
        {
            // A file holding only JSON null deserializes to null here rather than throwing.
            record = JsonSerializer.Deserialize<WindowLayoutRecord>(content, Written);
        }
        catch (JsonException)
        {
            // A presentation preference that will not parse is the first-launch layout, not an exception the
            // startup path must be taught to survive.
            return null;
        }

        // Each missing field falls back on its own before clamping: a file with only responseShare
        // 0.7 restores width 300 and share 0.7.
        return record is null
            ? null
            : WindowLayout.Restore(
                record.CollectionWidth ?? WindowLayout.DefaultCollectionWidth,
                record.ResponseShare ?? WindowLayout.DefaultResponseShare);
    }
}
