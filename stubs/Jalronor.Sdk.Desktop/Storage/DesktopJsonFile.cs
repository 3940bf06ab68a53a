// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Storage), not to be had: written from its callers.
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>
/// One JSON document under the app data folder. The first read loads it and later reads answer from
/// memory; a missing file reads as the fallback, and a file that does not parse or validate is moved
/// aside (to <c>name.invalid-yyyyMMddHHmmss.json</c>) and reads as the fallback too. Writes go to a
/// temporary file first and then take the document's place, so a document is never half written.
/// </summary>
public sealed class DesktopJsonFile<T> : IAsyncDisposable, IDisposable
{
    private readonly IAppDataFolder _folder;
    private readonly JsonTypeInfo<T> _typeInfo;
    private readonly T _fallback;
    private readonly TimeProvider _clock;
    private readonly ILogger _log;
    private readonly Func<T, bool>? _validate;
    private readonly IDesktopPendingWriters? _pendingWriters;
    private readonly SemaphoreSlim _disk = new(1, 1);
    private readonly Lock _gate = new();
    private T _value;
    private bool _loaded;
    private long _version;
    private long _written;
    private Task _behind = Task.CompletedTask;

    public DesktopJsonFile(
        IAppDataFolder folder,
        string relativePath,
        JsonTypeInfo<T> typeInfo,
        T fallback,
        TimeProvider clock,
        ILogger log,
        Func<T, bool>? validate = null,
        IDesktopPendingWriters? pendingWriters = null)
    {
        ArgumentNullException.ThrowIfNull(folder);
        ArgumentException.ThrowIfNullOrWhiteSpace(relativePath);
        ArgumentNullException.ThrowIfNull(typeInfo);
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(log);
        _folder = folder;
        RelativePath = relativePath;
        _typeInfo = typeInfo;
        _fallback = fallback;
        _value = fallback;
        _clock = clock;
        _log = log;
        _validate = validate;
        _pendingWriters = pendingWriters;
    }

    /// <summary>The document's path under the app data folder.</summary>
    public string RelativePath { get; }

    private string FullPath => Path.Combine(_folder.Path, RelativePath);

    /// <summary>The document's value: read from the disk the first time, from memory after.</summary>
    public async Task<DesktopJsonReading<T>> ReadAsync(CancellationToken cancellationToken)
    {
        lock (_gate)
        {
            if (_loaded)
            {
                return new DesktopJsonReading<T>(_value, null);
            }
        }

        await _disk.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            lock (_gate)
            {
                if (_loaded)
                {
                    return new DesktopJsonReading<T>(_value, null);
                }
            }

            (T value, string? movedAside) = await LoadAsync(cancellationToken).ConfigureAwait(false);
            lock (_gate)
            {
                // A value kept meanwhile is newer than the disk's.
                if (!_loaded)
                {
                    _value = value;
                    _loaded = true;
                }
                return new DesktopJsonReading<T>(_value, movedAside);
            }
        }
        finally
        {
            _disk.Release();
        }
    }

    /// <summary>Writes <paramref name="value"/> and completes once it is on the disk.</summary>
    public async Task WriteAsync(T value, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        Set(value);
        await FlushAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Takes <paramref name="value"/> at once and writes it behind the caller; writes made
    /// quickly after one another reach the disk as the last of them.</summary>
    public void Keep(T value)
    {
        Set(value);
        Task behind;
        lock (_gate)
        {
            behind = _behind = _behind.ContinueWith(
                _ => WriteBehindAsync(), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default).Unwrap();
        }
        _pendingWriters?.Track(behind);
    }

    /// <summary>Deletes the document, if one was written (its folder may not be there yet); it reads as the fallback after.</summary>
    public async Task DeleteAsync(CancellationToken cancellationToken)
    {
        await _disk.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            lock (_gate)
            {
                _value = _fallback;
                _loaded = true;
                _written = ++_version;
            }
            if (File.Exists(FullPath))
            {
                File.Delete(FullPath);
            }
        }
        finally
        {
            _disk.Release();
        }
    }

    public async ValueTask DisposeAsync()
    {
        Task behind;
        lock (_gate)
        {
            behind = _behind;
        }
        await behind.ConfigureAwait(false);
    }

    public void Dispose() => DisposeAsync().AsTask().GetAwaiter().GetResult();

    private void Set(T value)
    {
        lock (_gate)
        {
            _value = value;
            _loaded = true;
            _version++;
        }
    }

    private async Task WriteBehindAsync()
    {
        try
        {
            await FlushAsync(CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            _log.LogError(exception, "The document {Path} could not be written.", FullPath);
        }
    }

    /// <summary>Writes the newest value, unless a write of it or of a later one was already made.</summary>
    private async Task FlushAsync(CancellationToken cancellationToken)
    {
        await _disk.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            T value;
            long version;
            lock (_gate)
            {
                if (_written >= _version)
                {
                    return;
                }
                value = _value;
                version = _version;
            }

            string path = FullPath;
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            string temporary = path + ".tmp-" + Guid.NewGuid().ToString("N");
            try
            {
                await File.WriteAllBytesAsync(temporary, JsonSerializer.SerializeToUtf8Bytes(value, _typeInfo), CancellationToken.None).ConfigureAwait(false);
                File.Move(temporary, path, overwrite: true);
            }
            finally
            {
                File.Delete(temporary);
            }

            lock (_gate)
            {
                _written = Math.Max(_written, version);
            }
        }
        finally
        {
            _disk.Release();
        }
    }

    private async Task<(T Value, string? MovedAside)> LoadAsync(CancellationToken cancellationToken)
    {
        string path = FullPath;
        if (!File.Exists(path))
        {
            return (_fallback, null);
        }

        T? read;
        await using (FileStream stream = File.OpenRead(path))
        {
            try
            {
                read = await JsonSerializer.DeserializeAsync(stream, _typeInfo, cancellationToken).ConfigureAwait(false);
                if (read is not null && (_validate is null || _validate(read)))
                {
                    return (read, null);
                }
            }
            catch (JsonException exception)
            {
                _log.LogWarning(exception, "The document {Path} does not parse.", path);
            }
        }

        string aside = AsidePath(path);
        File.Move(path, aside);
        _log.LogWarning("The unreadable document {Path} was moved to {Aside}.", path, aside);
        return (_fallback, aside);
    }

    private string AsidePath(string path)
    {
        string folder = Path.GetDirectoryName(path)!;
        string name = Path.GetFileNameWithoutExtension(path);
        string stamp = _clock.GetUtcNow().ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
        string candidate = Path.Combine(folder, $"{name}.invalid-{stamp}.json");
        for (int suffix = 2; File.Exists(candidate); suffix++)
        {
            candidate = Path.Combine(folder, $"{name}.invalid-{stamp}-{suffix}.json");
        }
        return candidate;
    }
}
