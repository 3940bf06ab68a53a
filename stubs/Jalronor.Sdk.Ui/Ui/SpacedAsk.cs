// Stand-in for the maker's UI kit (Jalronor.Sdk.Ui), not to be had: written from its callers in SylaZa.Ui.
namespace Jalronor.Sdk.Ui;

/// <summary>
/// Asks spaced out in time: a new ask waits Spacing and replaces any ask still waiting or running (that one is
/// cancelled), so only the last answer is taken. Answers are handed over through the component's InvokeAsync.
/// </summary>
public sealed class SpacedAsk<T> : IDisposable
{
    readonly TimeProvider _clock;
    readonly TimeSpan _spacing;
    readonly Func<Func<Task>, Task> _invoke;
    readonly Func<T, Task> _take;
    readonly Func<Exception, Task>? _failed;
    readonly object _gate = new();
    CancellationTokenSource? _current;
    Func<CancellationToken, Task<T>>? _waiting;
    bool _stopped;

    public SpacedAsk(TimeProvider clock, TimeSpan spacing, Func<Func<Task>, Task> invoke, Func<T, Task> take, Func<Exception, Task>? failed = null)
    {
        _clock = clock;
        _spacing = spacing;
        _invoke = invoke;
        _take = take;
        _failed = failed;
    }

    public SpacedAsk(TimeProvider clock, TimeSpan spacing, Func<Func<Task>, Task> invoke, Action<T> take, Func<Exception, Task>? failed = null)
        : this(clock, spacing, invoke, answer => { take(answer); return Task.CompletedTask; }, failed) { }

    /// <summary>Asks after the spacing; a later ask replaces this one.</summary>
    public void Ask(Func<CancellationToken, Task<T>> ask) => _ = RunAsync(ask, _spacing);

    /// <summary>Asks at once, replacing any waiting ask, and completes when the answer is taken.</summary>
    public Task NowAsync(Func<CancellationToken, Task<T>> ask) => RunAsync(ask, TimeSpan.Zero);

    /// <summary>Whether an ask is still waiting out its spacing.</summary>
    public bool Pending
    {
        get { lock (_gate) return _waiting is not null; }
    }

    /// <summary>Runs a waiting ask at once, if there is one.</summary>
    public Task FlushAsync()
    {
        Func<CancellationToken, Task<T>>? waiting;
        lock (_gate) waiting = _waiting;
        return waiting is null ? Task.CompletedTask : RunAsync(waiting, TimeSpan.Zero);
    }

    /// <summary>Drops any waiting or running ask; a later Ask starts again.</summary>
    public void Stop()
    {
        lock (_gate)
        {
            _current?.Cancel();
            _current = null;
            _waiting = null;
        }
    }

    public void Dispose()
    {
        lock (_gate) _stopped = true;
        Stop();
    }

    async Task RunAsync(Func<CancellationToken, Task<T>> ask, TimeSpan wait)
    {
        CancellationTokenSource mine;
        lock (_gate)
        {
            if (_stopped) return;
            _current?.Cancel();
            mine = _current = new CancellationTokenSource();
            _waiting = ask;
        }

        try
        {
            if (wait > TimeSpan.Zero) await Task.Delay(wait, _clock, mine.Token);
            lock (_gate) if (ReferenceEquals(_current, mine)) _waiting = null;
            var answer = await ask(mine.Token);
            if (mine.IsCancellationRequested) return;
            await _invoke(() => mine.IsCancellationRequested ? Task.CompletedTask : _take(answer));
        }
        catch (OperationCanceledException) when (mine.IsCancellationRequested)
        {
        }
        catch (Exception failure) when (_failed is not null)
        {
            await _invoke(() => _failed(failure));
        }
    }
}
