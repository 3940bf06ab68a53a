// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
namespace Jalronor.Sdk.Ui;

/// <summary>
/// A save asked often but run at most once per interval. Flushing runs a save still owed at once;
/// disposing asynchronously runs it too, disposing drops it.
/// </summary>
public sealed class SpacedSave : IDisposable, IAsyncDisposable
{
    readonly TimeProvider _clock;
    readonly TimeSpan _interval;
    readonly Func<Func<Task>, Task> _invoke;
    readonly Func<CancellationToken, Task> _save;
    readonly object _gate = new();
    bool _owed;
    bool _waiting;
    bool _disposed;

    public SpacedSave(TimeProvider clock, TimeSpan interval, Func<Func<Task>, Task> invoke, Func<CancellationToken, Task> save)
    {
        _clock = clock;
        _interval = interval;
        _invoke = invoke;
        _save = save;
    }

    /// <summary>Asks for a save; it runs once the interval has passed, with the given token.</summary>
    public Task AskAsync(CancellationToken cancellationToken)
    {
        lock (_gate)
        {
            if (_disposed) return Task.CompletedTask;
            _owed = true;
            if (_waiting) return Task.CompletedTask;
            _waiting = true;
        }
        _ = WaitAndSaveAsync(cancellationToken);
        return Task.CompletedTask;
    }

    /// <summary>Runs a save still owed now, if there is one.</summary>
    public Task FlushAsync() => SaveOwedAsync(CancellationToken.None);

    async Task WaitAndSaveAsync(CancellationToken cancellationToken)
    {
        try
        {
            await Task.Delay(_interval, _clock, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // The save stays owed: a flush or a later ask runs it.
            lock (_gate) _waiting = false;
            return;
        }
        lock (_gate) _waiting = false;
        await SaveOwedAsync(cancellationToken);
    }

    async Task SaveOwedAsync(CancellationToken cancellationToken)
    {
        lock (_gate)
        {
            if (!_owed) return;
            _owed = false;
        }
        await _invoke(() => _save(cancellationToken));
    }

    /// <summary>Stops asking; a save still owed is dropped.</summary>
    public void Dispose()
    {
        lock (_gate)
        {
            _disposed = true;
            _owed = false;
        }
    }

    /// <summary>Stops asking and runs a save still owed.</summary>
    public async ValueTask DisposeAsync()
    {
        lock (_gate) _disposed = true;
        await SaveOwedAsync(CancellationToken.None);
    }
}
