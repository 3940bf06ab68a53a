namespace Jalronor.Sdk.Application.Dispatching.Internal;

using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Jalronor.Sdk.Application.Pipeline;

/// <summary>
/// The shared lifecycle of one resolved dispatch scope: the service provider to resolve from and the cancellation that
/// flags the scope as ended. Also the one place where the scope's cancellation is applied to a dispatch: it checks it
/// before the dispatch runs, hands the dispatch a token linked to it with the caller's, and converts a cancellation
/// surfacing from a dispatch to a dispatch cancellation exactly when the scope has flagged to end while the dispatch ran.
/// Shared by every wrapper so the behavior is identical whatever the request shape.
/// </summary>
internal sealed class DispatchScope
{
    /// <summary>
    /// Keyed by service type; each value is the TService[] built by All, so the cast in All always
    /// matches its key.
    /// </summary>
    private readonly ConcurrentDictionary<Type, object> _resolved = new();
    private readonly CancellationTokenSource _ending = new();
    private IDispatchObserver[]? _observers;

    public DispatchScope(IServiceProvider services) => Services = services;

    public IServiceProvider Services { get; }

    public CancellationToken Ended => _ending.Token;

    public bool HasEnded => _ending.IsCancellationRequested;

    public void End()
    {
        if (!_ending.IsCancellationRequested)
        {
            // Not awaited: End returns at once and the token's callbacks run in the background.
            // The check above only skips repeat calls; two racing callers may both cancel, which
            // is harmless.
            _ending.CancelAsync();
        }
    }

    public async Task<TResponse> GuardAsync<TResponse>(Func<CancellationToken, Task<TResponse>> dispatch, CancellationToken cancellationToken)
    {
        // A scope already ended never starts a dispatch.
        _ending.Token.ThrowIfCancellationRequested();
        using CancellationTokenSource? linked = Link(cancellationToken);

        try
        {
            // With an uncancellable caller token no linked source is made and the scope's own
            // token is passed, saving an allocation.
            TResponse response = await dispatch(linked?.Token ?? _ending.Token).ConfigureAwait(false);
            // A dispatch that completes after the scope ended still surfaces as cancelled, so
            // callers never use a result from a dead scope.
            _ending.Token.ThrowIfCancellationRequested();
            return response;
        }
        catch (Exception failure) when (failure is not OperationCanceledException && FoundEnded())
        {
            throw Cancellation(failure);
        }
    }

    public async Task GuardAsync(Func<CancellationToken, Task> dispatch, CancellationToken cancellationToken)
    {
        _ending.Token.ThrowIfCancellationRequested();
        using CancellationTokenSource? linked = Link(cancellationToken);

        try
        {
            await dispatch(linked?.Token ?? _ending.Token).ConfigureAwait(false);
            _ending.Token.ThrowIfCancellationRequested();
        }
        catch (Exception failure) when (failure is not OperationCanceledException && FoundEnded())
        {
            throw Cancellation(failure);
        }
    }

    /// <summary>
    /// The open bracketing every stream open: it checks the scope's cancellation before the open runs, hands the open
    /// a token linked to it with the enumeration's, and converts a cancellation surfacing while the step of the
    /// enumeration runs to a dispatch cancellation exactly when the scope has flagged to end while that step ran. From
    /// the first step every step of the enumeration is bracketed that way.
    /// </summary>
    /// <param name="open">The open of the stream, it closes over whatever the open pipeline needs.</param>
    /// <param name="cancellationToken">The enumeration's cancellation.</param>
    public async IAsyncEnumerable<TItem> Guard<TItem>(
        Func<CancellationToken, IAsyncEnumerable<TItem>> open,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Checked before the open, so an ended scope opens no stream and tells no observer.
        _ending.Token.ThrowIfCancellationRequested();
        using CancellationTokenSource? linked = Link(cancellationToken);

        CancellationToken token = linked?.Token ?? _ending.Token;
        IAsyncEnumerator<TItem>? enumerator = null;
        try
        {
            while (true)
            {
                try
                {
                    // The open runs lazily inside the first step, so its failures are converted
                    // like any later step's. The enumerator is kept so later steps reuse it.
                    enumerator ??= open(token).GetAsyncEnumerator(token);
                    if (!await enumerator.MoveNextAsync().ConfigureAwait(false))
                    {
                        break;
                    }
                }
                catch (Exception failure) when (failure is not OperationCanceledException && FoundEnded())
                {
                    throw Cancellation(failure);
                }

                // The yield sits outside the try because C# forbids yield return inside a try with
                // a catch clause.
                yield return enumerator.Current;
            }
        }
        finally
        {
            if (enumerator is not null)
            {
                // Disposal runs on break, failure and early exit by the consumer, and its failures
                // are converted the same way.
                await DisposeAsync(enumerator).ConfigureAwait(false);
            }
        }

        // A stream that ran to its end while the scope ended reports cancellation rather than
        // normal completion.
        _ending.Token.ThrowIfCancellationRequested();
    }

    public void TellObservers(Type request)
    {
        // Observers are resolved once per scope. Concurrent first calls may each resolve; the last
        // assignment wins.
        IDispatchObserver[] observers = _observers ??= Services.GetServices<IDispatchObserver>().ToArray();
        foreach (IDispatchObserver observer in observers)
        {
            observer.Dispatching(request);
        }
    }

    /// <summary>
    /// Every registered implementation of a service, resolved at most once per scope. The pipeline behaviors are
    /// looked up on every dispatch, so keeping them on the scope spares re-enumerating the provider and reallocating
    /// an array each time.
    /// </summary>
    public TService[] All<TService>() =>
        (TService[])_resolved.GetOrAdd(typeof(TService), static (Type _, IServiceProvider provider) => provider.GetServices<TService>().ToArray(), Services);

    /// <summary>
    /// Probes the provider: resolving anything from a disposed provider throws
    /// ObjectDisposedException, which also marks the scope ended so later checks are quick.
    /// </summary>
    private bool FoundEnded()
    {
        if (_ending.IsCancellationRequested)
        {
            return true;
        }

        try
        {
            Services.GetService(typeof(IServiceProvider));
            return false;
        }
        catch (ObjectDisposedException)
        {
            End();
            return true;
        }
    }

    /// <summary>
    /// Returns null when the caller token can never cancel; callers then fall back to the scope's
    /// token.
    /// </summary>
    private CancellationTokenSource? Link(CancellationToken cancellationToken) =>
        cancellationToken.CanBeCanceled
            ? CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _ending.Token)
            : null;

    /// <summary>
    /// The original failure is kept as the inner exception, and the scope's token is attached as
    /// the cancelled token.
    /// </summary>
    private OperationCanceledException Cancellation(Exception failure) =>
        new("The scope the dispatcher belongs to ended while the dispatch ran.", failure, _ending.Token);

    private async ValueTask DisposeAsync<TItem>(IAsyncEnumerator<TItem> enumerator)
    {
        try
        {
            await enumerator.DisposeAsync().ConfigureAwait(false);
        }
        catch (Exception failure) when (failure is not OperationCanceledException && FoundEnded())
        {
            throw Cancellation(failure);
        }
    }
}
