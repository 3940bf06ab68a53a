// Stand-in for the maker's desktop UI kit (Jalronor.Sdk.Desktop.Ui): written from its callers in SylaZa.Ui.
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Queries;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Ui;

/// <summary>Follows a watch query: each reading its stream yields is handed over as it comes, until the stream ends or is cancelled.</summary>
public static class Watches
{
    /// <summary>
    /// Starts following <paramref name="query"/> and answers at once; the answer's
    /// <see cref="Following{T}.LastAsync"/> waits for the first reading and gives the newest one.
    /// A failure is logged and handed to <paramref name="onFailure"/>.
    /// </summary>
    public static Following<T> Follow<T>(
        IDispatcher dispatcher,
        IStreamQuery<T> query,
        Func<T, Task> onChange,
        ILogger log,
        Func<Exception, Task> onFailure,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(dispatcher);
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(onChange);
        ArgumentNullException.ThrowIfNull(log);
        ArgumentNullException.ThrowIfNull(onFailure);
        var following = new Following<T>();
        following.Run(RunAsync(dispatcher, query, onChange, log, onFailure, following, cancellationToken));
        return following;
    }

    /// <summary>Follows <paramref name="query"/> until its stream ends or <paramref name="cancellationToken"/> is cancelled.</summary>
    public static Task FollowAsync<T>(
        IDispatcher dispatcher,
        IStreamQuery<T> query,
        Func<T, Task> onChange,
        ILogger log,
        Func<Exception, Task> onFailure,
        CancellationToken cancellationToken) =>
        Follow(dispatcher, query, onChange, log, onFailure, cancellationToken).Ended;

    private static async Task RunAsync<T>(
        IDispatcher dispatcher,
        IStreamQuery<T> query,
        Func<T, Task> onChange,
        ILogger log,
        Func<Exception, Task> onFailure,
        Following<T> following,
        CancellationToken cancellationToken)
    {
        await Task.Yield();
        try
        {
            await foreach (var reading in dispatcher.Stream(query, cancellationToken).ConfigureAwait(false))
            {
                following.Read(reading);
                await onChange(reading).ConfigureAwait(false);
            }

            following.Stopped(null, cancellationToken);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            following.Stopped(null, cancellationToken);
        }
        catch (Exception exception)
        {
            log.LogWarning(exception, "Following {Query} failed.", query.GetType().Name);
            following.Stopped(exception, cancellationToken);
            await onFailure(exception).ConfigureAwait(false);
        }
    }
}

/// <summary>A watch being followed: the newest reading it has yielded.</summary>
public sealed class Following<T>
{
    private readonly TaskCompletionSource _first = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly object _gate = new();
    private T? _last;
    private bool _read;

    internal Task Ended { get; private set; } = Task.CompletedTask;

    /// <summary>The newest reading, once there is one; throws when the watch ended, failed or was cancelled before its first.</summary>
    public async Task<T> LastAsync(CancellationToken cancellationToken)
    {
        await _first.Task.WaitAsync(cancellationToken).ConfigureAwait(false);
        lock (_gate)
        {
            return _last!;
        }
    }

    internal void Run(Task running) => Ended = running;

    internal void Read(T reading)
    {
        lock (_gate)
        {
            _last = reading;
            _read = true;
        }

        _first.TrySetResult();
    }

    internal void Stopped(Exception? failure, CancellationToken cancellationToken)
    {
        lock (_gate)
        {
            if (_read)
            {
                return;
            }
        }

        if (failure is not null)
        {
            _first.TrySetException(failure);
        }
        else if (cancellationToken.IsCancellationRequested)
        {
            _first.TrySetCanceled(cancellationToken);
        }
        else
        {
            _first.TrySetException(new InvalidOperationException("The watch ended before its first reading."));
        }
    }
}

/// <summary>Follows a watch query from the dispatcher.</summary>
public static class DispatcherFollowing
{
    /// <summary>Follows <paramref name="query"/> until its stream ends or <paramref name="cancellationToken"/> is cancelled.</summary>
    public static Task FollowAsync<T>(
        this IDispatcher dispatcher,
        IStreamQuery<T> query,
        Func<T, Task> onChange,
        ILogger log,
        Func<Exception, Task> onFailure,
        CancellationToken cancellationToken) =>
        Watches.FollowAsync(dispatcher, query, onChange, log, onFailure, cancellationToken);
}
