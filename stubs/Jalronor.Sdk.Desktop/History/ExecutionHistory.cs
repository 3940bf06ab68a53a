// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.History), not to be had: written from its callers.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>
/// The history of the items one kind of run recorded, kept per scope, newest first. Kept on the
/// disk, each scope is one file under the app data folder (<c>history/NAME/SCOPE.json</c>), its
/// entries' attachments files in a folder beside it (<c>history/NAME/SCOPE/ID-0.bin</c>); a scope's
/// file that cannot be read is set aside and the scope starts over. Kept in memory, it lasts as
/// long as the process.
/// </summary>
public sealed class ExecutionHistory<T> : IExecutionHistory
{
    private readonly HistoryOptions<T> _options;
    private readonly TimeProvider _clock;
    private readonly IAppDataFolder? _folder;
    private readonly JsonTypeInfo<T>? _typeInfo;
    private readonly ILogger _log;
    private readonly ConcurrentDictionary<string, Scope> _scopes = new(StringComparer.Ordinal);

    internal ExecutionHistory(string name, HistoryOptions<T> options, TimeProvider clock, IAppDataFolder? folder, JsonTypeInfo<T>? typeInfo, ILogger? log)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(clock);
        Name = name;
        _options = options;
        _clock = clock;
        _folder = folder;
        _typeInfo = typeInfo;
        _log = log ?? NullLogger.Instance;
    }

    /// <summary>The name the history is asked for by.</summary>
    internal string Name { get; }

    internal Task<HistoryEntry<T>> RecordAsync(string scope, T item, byte[]? attachment, CancellationToken cancellationToken) =>
        ChangeAsync(scope, async (kept, entries) =>
        {
            // An item recorded again counts as one more run of the entry it equals.
            var same = entries.FindIndex(each => EqualityComparer<T>.Default.Equals(each.Item, item));
            var entry = new HistoryEntry<T>
            {
                Id = same >= 0 ? entries[same].Id : Guid.NewGuid(),
                LastRun = _clock.GetUtcNow(),
                Runs = same >= 0 ? entries[same].Runs + 1 : 1,
                HasAttachment = attachment is not null,
                Item = item,
            };
            if (same >= 0)
            {
                entries.RemoveAt(same);
            }

            entries.Insert(0, entry);
            await KeepAttachmentAsync(kept, entry.Id, attachment, cancellationToken).ConfigureAwait(false);
            while (_options.MaxPerScope > 0 && entries.Count > _options.MaxPerScope)
            {
                await KeepAttachmentAsync(kept, entries[^1].Id, null, cancellationToken).ConfigureAwait(false);
                entries.RemoveAt(entries.Count - 1);
            }

            return entry;
        }, cancellationToken);

    internal async Task<HistoryListing<T>> ListAsync(string scope, string? search, CancellationToken cancellationToken)
    {
        var (entries, setAside) = await ReadAsync(scope, cancellationToken).ConfigureAwait(false);
        string? sought = string.IsNullOrWhiteSpace(search) ? null : search.Trim();
        HistoryEntry<T>[] found = [.. entries.Where(entry => sought is null
            || (_options.SearchText?.Invoke(entry.Item) ?? string.Empty).Contains(sought, StringComparison.CurrentCultureIgnoreCase))];
        var zone = _clock.LocalTimeZone;
        var today = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(_clock.GetUtcNow(), zone).DateTime);
        return new HistoryListing<T>
        {
            Entries = found,
            Days =
            [
                .. found
                    .GroupBy(entry => DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(entry.LastRun, zone).DateTime))
                    .Select(day => new HistoryListingDay<T>
                    {
                        Day = day.Key,
                        Kind = day.Key == today ? HistoryDayKind.Today : day.Key == today.AddDays(-1) ? HistoryDayKind.Yesterday : HistoryDayKind.Earlier,
                        Entries = [.. day],
                    }),
            ],
            SetAside = setAside,
        };
    }

    internal async Task<HistoryEntry<T>?> EntryAsync(string scope, Guid id, CancellationToken cancellationToken) =>
        (await ReadAsync(scope, cancellationToken).ConfigureAwait(false)).Entries.FirstOrDefault(entry => entry.Id == id);

    async Task<byte[]?> IExecutionHistory.AttachmentAsync(string scope, Guid id, int index, CancellationToken cancellationToken)
    {
        var kept = await LoadedAsync(scope, cancellationToken).ConfigureAwait(false);
        if (_folder is null)
        {
            lock (kept.Attachments)
            {
                return kept.Attachments.TryGetValue((id, index), out var bytes) ? bytes : null;
            }
        }

        try
        {
            return await File.ReadAllBytesAsync(AttachmentPath(scope, id, index), cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is FileNotFoundException or DirectoryNotFoundException)
        {
            return null;
        }
    }

    Task IExecutionHistory.ForgetAsync(string scope, Guid id, CancellationToken cancellationToken) =>
        ChangeAsync(scope, async (kept, entries) =>
        {
            if (entries.RemoveAll(entry => entry.Id == id) > 0)
            {
                await KeepAttachmentAsync(kept, id, null, cancellationToken).ConfigureAwait(false);
            }

            return true;
        }, cancellationToken);

    async Task IExecutionHistory.ClearAsync(string scope, bool forgetSetAside, CancellationToken cancellationToken)
    {
        var kept = await LoadedAsync(scope, cancellationToken).ConfigureAwait(false);
        await kept.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            kept.Entries = [];
            kept.SetAside = forgetSetAside ? null : kept.SetAside;
            lock (kept.Attachments)
            {
                kept.Attachments.Clear();
            }

            if (kept.File is not null)
            {
                await kept.File.DeleteAsync(cancellationToken).ConfigureAwait(false);
                string attachments = AttachmentsPath(scope);
                if (Directory.Exists(attachments))
                {
                    Directory.Delete(attachments, recursive: true);
                }
            }
        }
        finally
        {
            kept.Gate.Release();
        }
    }

    async Task IExecutionHistory.DismissSetAsideAsync(string scope, CancellationToken cancellationToken) =>
        (await LoadedAsync(scope, cancellationToken).ConfigureAwait(false)).SetAside = null;

    private async Task<(IReadOnlyList<HistoryEntry<T>> Entries, string? SetAside)> ReadAsync(string scope, CancellationToken cancellationToken)
    {
        var kept = await LoadedAsync(scope, cancellationToken).ConfigureAwait(false);
        await kept.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            return ([.. kept.Entries!], kept.SetAside);
        }
        finally
        {
            kept.Gate.Release();
        }
    }

    private async Task<TResult> ChangeAsync<TResult>(string scope, Func<Scope, List<HistoryEntry<T>>, Task<TResult>> change, CancellationToken cancellationToken)
    {
        var kept = await LoadedAsync(scope, cancellationToken).ConfigureAwait(false);
        await kept.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            List<HistoryEntry<T>> entries = [.. kept.Entries!];
            var result = await change(kept, entries).ConfigureAwait(false);
            kept.Entries = entries;
            if (kept.File is not null)
            {
                await kept.File.WriteAsync(new KeptHistory
                {
                    Entries = [.. entries.Select(entry => new KeptHistoryEntry
                    {
                        Id = entry.Id,
                        LastRun = entry.LastRun,
                        Runs = entry.Runs,
                        HasAttachment = entry.HasAttachment,
                        Item = JsonSerializer.SerializeToElement(entry.Item, _typeInfo!),
                    })],
                }, cancellationToken).ConfigureAwait(false);
            }

            return result;
        }
        finally
        {
            kept.Gate.Release();
        }
    }

    /// <summary>The scope, its entries read from its file the first time it is asked for.</summary>
    private async Task<Scope> LoadedAsync(string scope, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(scope);
        if (scope is "." or ".." || scope.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            throw new ArgumentException("A history scope names a file.", nameof(scope));
        }

        var kept = _scopes.GetOrAdd(scope, named => new Scope(named, _folder is null || _typeInfo is null
            ? null
            : new DesktopJsonFile<KeptHistory>(_folder, Path.Combine("history", Name, named + ".json"), HistoryJsonContext.Default.KeptHistory, KeptHistory.Empty, _clock, _log)));
        if (kept.Entries is not null)
        {
            return kept;
        }

        await kept.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (kept.Entries is null && kept.File is not null)
            {
                var reading = await kept.File.ReadAsync(cancellationToken).ConfigureAwait(false);
                kept.SetAside = reading.MovedAside;
                kept.Entries = [.. reading.Value.Entries.Select(Restored).OfType<HistoryEntry<T>>()];
            }

            kept.Entries ??= [];
            return kept;
        }
        finally
        {
            kept.Gate.Release();
        }
    }

    private HistoryEntry<T>? Restored(KeptHistoryEntry entry)
    {
        try
        {
            return JsonSerializer.Deserialize(entry.Item, _typeInfo!) is { } item
                ? new HistoryEntry<T> { Id = entry.Id, LastRun = entry.LastRun, Runs = entry.Runs, HasAttachment = entry.HasAttachment, Item = item }
                : null;
        }
        catch (JsonException exception)
        {
            _log.LogWarning(exception, "The history entry {Id} of {Name} could not be read and was left out.", entry.Id, Name);
            return null;
        }
    }

    /// <summary>Keeps <paramref name="bytes"/> as the entry's attachment, or forgets it when null.</summary>
    private async Task KeepAttachmentAsync(Scope kept, Guid id, byte[]? bytes, CancellationToken cancellationToken)
    {
        if (kept.File is null)
        {
            lock (kept.Attachments)
            {
                if (bytes is null)
                {
                    kept.Attachments.Remove((id, 0));
                }
                else
                {
                    kept.Attachments[(id, 0)] = bytes;
                }
            }

            return;
        }

        string path = AttachmentPath(kept.Name, id, 0);
        if (bytes is null)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            return;
        }

        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        string temporary = path + ".tmp";
        await File.WriteAllBytesAsync(temporary, bytes, cancellationToken).ConfigureAwait(false);
        File.Move(temporary, path, overwrite: true);
    }

    private string AttachmentsPath(string scope) => Path.Combine(_folder!.Path, "history", Name, scope);

    private string AttachmentPath(string scope, Guid id, int index) =>
        Path.Combine(AttachmentsPath(scope), id.ToString("N") + "-" + index.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".bin");

    private sealed class Scope(string name, DesktopJsonFile<KeptHistory>? file)
    {
        internal string Name { get; } = name;

        public SemaphoreSlim Gate { get; } = new(1, 1);

        public DesktopJsonFile<KeptHistory>? File { get; } = file;

        public List<HistoryEntry<T>>? Entries { get; set; }

        public string? SetAside { get; set; }

        public Dictionary<(Guid Id, int Index), byte[]> Attachments { get; } = [];
    }
}
