using System.Globalization;
using System.Text.Json;
using SylaZa.Application.Collections;
using SylaZa.Domain.Collections;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Domain.Identifiers;
using Microsoft.Extensions.Logging;

namespace SylaZa.Infrastructure.Collections;

/// <summary>
/// The collections the user has, in one small file in the app-data folder.
/// </summary>
/// <remarks>
/// <para>
/// Every change rewrites the whole file through <see cref="AtomicJsonFile"/>: the application holds a
/// dozen of these, not thousands, and writing it whole is the only way to rename over it atomically.
/// </para>
/// <para>
/// Reading a file that is gone is not an error and is not even remarkable: the application has never
/// been run, and the collections simply do not exist yet. Reading one that <b>will not parse</b> moves it
/// aside under <c>collections.invalid-</c> and starts the list empty; otherwise every later save would
/// overwrite the one thing that would explain why the list is empty.
/// </para>
/// <para>
/// Removing a collection also deletes the file that holds its content.
/// </para>
/// </remarks>
public sealed partial class CollectionsFile : ICollectionRepository
{
    /// <summary>The name of the collections file.</summary>
    public const string FileName = "collections.json";

    /// <summary>The name of the folder that holds the collections' content.</summary>
    public const string ContentFolderName = "collections";

    private static readonly JsonSerializerOptions Written = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private readonly IAppDataFolder _folder;
    private readonly TimeProvider _clock;
    private readonly ILogger<CollectionsFile> _log;
    /// <summary>
    /// Every change reads, modifies and writes; without this gate two adds could each read the same
    /// list, and the second write would drop the first.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(initialCount: 1, maxCount: 1);
    private readonly Action<string, string> _putInPlace;
    /// <summary>
    /// Path of the file last moved aside, kept for the life of this instance so every later list
    /// reports it, not only the read that moved it.
    /// </summary>
    private string? _movedAside;

    /// <summary>Moves each written file into place with <see cref="File.Move(string, string, bool)"/>, overwriting the previous one.</summary>
    public CollectionsFile(IAppDataFolder folder, TimeProvider clock, ILogger<CollectionsFile> log)
        : this(folder, clock, log, (temporary, file) => File.Move(temporary, file, overwrite: true)) { }

    /// <summary>Owns the folder and how bytes are moved into place; nothing else is reachable, which is the whole of its power over the disk.</summary>
    /// <remarks>Only the tests use this, through <c>InternalsVisibleTo</c>.</remarks>
    internal CollectionsFile(
        IAppDataFolder folder,
        TimeProvider clock,
        ILogger<CollectionsFile> log,
        Action<string, string> putInPlace)
    {
        ArgumentNullException.ThrowIfNull(folder);
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(log);
        ArgumentNullException.ThrowIfNull(putInPlace);

        _folder = folder;
        _clock = clock;
        _log = log;
        _putInPlace = putInPlace;
    }

    private string ThePath => Path.Combine(_folder.Path, FileName);

    /// <inheritdoc />
    public async Task<StoredCollections> ListAsync(CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            return await ReadAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <inheritdoc />
    public async Task AddAsync(Collection collection, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(collection);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            StoredCollections current = await ReadAsync(cancellationToken).ConfigureAwait(false);
            // New collections go last, so the file keeps insertion order.
            Collection[] updated = [.. current.Collections, collection];
            await WriteAsync(updated, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <inheritdoc />
    public async Task<bool> ReplaceAsync(Collection collection, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(collection);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            StoredCollections current = await ReadAsync(cancellationToken).ConfigureAwait(false);
            // An unknown id writes nothing and reports false.
            if (current.Collections.All(saved => saved.Id != collection.Id))
            {
                return false;
            }

            // Swapped in place, so the collection keeps its position in the list.
            List<Collection> updated =
                [.. current.Collections.Select(saved => saved.Id == collection.Id ? collection : saved)];
            await WriteAsync(updated, cancellationToken).ConfigureAwait(false);
            return true;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <inheritdoc />
    public async Task<bool> RemoveAsync(CollectionId collection, CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            StoredCollections current = await ReadAsync(cancellationToken).ConfigureAwait(false);
            if (current.Collections.All(saved => saved.Id != collection))
            {
                return false;
            }

            var updated = new List<Collection>();
            updated.AddRange(current.Collections.Where(saved => saved.Id != collection));
            await WriteAsync(updated, cancellationToken).ConfigureAwait(false);

            // The content file goes only after the list no longer names it, so a failed write
            // leaves both in place rather than a listed collection with no content.
            string content = ContentOf(collection);
            if (File.Exists(content))
            {
                File.Delete(content);
            }

            return true;
        }
        finally
        { 
            _gate.Release();
        }
    }

    internal string ContentOf(CollectionId collection) =>
        CollectionContentFile.PathIn(_folder.Path, new(collection.Value));

    private async Task<StoredCollections> ReadAsync(CancellationToken cancellationToken)
    {
        // The missing-file path awaits nothing, so cancellation is checked here for every path.
        cancellationToken.ThrowIfCancellationRequested();
        if (!File.Exists(ThePath))
        {
            // Still reports an earlier move aside, since after that move the file is gone.
            return new StoredCollections { Collections = [], MovedAside = _movedAside };
        }

        string content = await File.ReadAllTextAsync(ThePath, cancellationToken).ConfigureAwait(false);
        IReadOnlyList<Collection>? parsed = Parsed(content);
        if (parsed is not null)
        {
            return new StoredCollections { Collections = parsed, MovedAside = _movedAside };
        }

        string was = ThePath;
        // Moved before the empty list is returned, so the next save writes a fresh file instead of
        // overwriting the unreadable one.
        _movedAside = MoveAside();
        Unreadable(_log, was, _movedAside);
        return new StoredCollections { Collections = [], MovedAside = _movedAside };
    }

    private Task WriteAsync(IReadOnlyList<Collection> collections, CancellationToken cancellationToken)
    {
        IEnumerable<CollectionRecord> records = collections.Select(
            collection => new CollectionRecord
            {
                Id = Identifier.ToCanonicalString(collection.Id),
                Name = collection.Name.Value,
                Color = JsonNamingPolicy.CamelCase.ConvertName(collection.Color.ToString()),
                CreatedAt = collection.CreatedAt,
            });

        return AtomicJsonFile.WriteAsync(ThePath, records, Written, _putInPlace, cancellationToken);
    }

    private static IReadOnlyList<Collection>? Parsed(string content)
    {
        CollectionRecord[]? records;
        try
        {
            records = JsonSerializer.Deserialize<CollectionRecord[]>(content, Written);
        }
        catch (JsonException)
        {
            return null;
        }

        // A file holding only JSON null counts as unreadable and is moved aside too.
        if (records is null)
        {
            return null;
        }

        var collections = new List<Collection>(records.Length);
        foreach (CollectionRecord record in records)
        {
            // One bad record, including a null entry, rejects the whole file, so it is moved aside
            // intact rather than rewritten without that record by the next save.
            if (record?.CreatedAt is not { } createdAt
                || !Identifier.TryParse(record.Id, out CollectionId id)
                || !CollectionName.TryParse(record.Name, out CollectionName? name, out _)
                || Colour(record.Color) is not { } color)
            {
                return null;
            }

            collections.Add(Collection.Restore(id, name, color, createdAt));
        }

        return collections;
    }

    /// <summary>
    /// Cast to nullable so that no match gives null rather than the enum's default, which would be
    /// a real colour; matching is ordinal, so "Teal" does not match "teal".
    /// </summary>
    private static IdentityColor? Colour(string written) =>
        Enum.GetValues<IdentityColor>()
            .Select(color => (IdentityColor?)color)
            .FirstOrDefault(color => string.Equals(
                JsonNamingPolicy.CamelCase.ConvertName(color!.Value.ToString()),
                written,
                StringComparison.Ordinal));

    /// <remarks>Suffixing only on a collision is what stops a run of startups running the moves into each other.</remarks>
    private string MoveAside()
    {
        // Local time to the second, so two moves within one second share a stamp; the loop below
        // then adds -1, -2 and so on.
        string stamp = _clock.GetLocalNow().ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        string candidate = Path.Combine(_folder.Path, "collections.invalid-" + stamp + ".json");

        for (int suffix = 1; File.Exists(candidate); suffix++)
        {
            candidate = Path.Combine(_folder.Path, "collections.invalid-" + stamp + "-" + suffix + ".json");
        }

        File.Move(ThePath, candidate);
        return candidate;
    }

    [LoggerMessage(
        EventId = 1,
        Level = LogLevel.Warning,
        Message = "The collections at {Path} could not be read, and were moved to {MovedTo}; the list starts empty.")]
    private static partial void Unreadable(ILogger log, string path, string movedTo);
}
