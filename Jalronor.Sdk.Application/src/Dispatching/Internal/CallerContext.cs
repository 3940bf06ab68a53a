/*
 * Moves asynchronous work off the caller's synchronization context onto the thread pool. The two
 * delegate overloads queue their work with Task.Run. The stream overload wraps each step of an
 * async sequence, and its disposal, the same way, except when running in a browser.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Jalronor.Sdk.Application.Dispatching.Internal;

internal static class CallerContext
{
    /// <summary>
    /// True when a synchronization context is installed and the code is not running in a browser.
    /// It is read fresh at each use, so it reflects whichever thread runs that step.
    /// </summary>
    public static bool MustBeLeft => SynchronizationContext.Current is not null && !OperatingSystem.IsBrowser();

    public static Task Leave<TState>(TState state, Func<TState, Task> work) =>
        Task.Run(() => work(state));

    public static Task<TResponse> Leave<TState, TResponse>(TState state, Func<TState, Task<TResponse>> work) =>
        Task.Run(() => work(state));

    public static IAsyncEnumerable<TItem> Leave<TItem>(IAsyncEnumerable<TItem> flow)
    {
        if (OperatingSystem.IsBrowser()) return flow;

        return LeaveEachStep(flow, CancellationToken.None);
    }

    private static async IAsyncEnumerable<TItem> LeaveEachStep<TItem>(
        IAsyncEnumerable<TItem> flow,
        [EnumeratorCancellation]CancellationToken cancellationToken)
    {
        var enumerator = flow.GetAsyncEnumerator(cancellationToken);

        Exception? caughtException = null;

        try
        {
            while (true)
            {
                TItem current;

                try
                {
                    // When a context is present, the move step runs on the thread pool so the
                    // source's continuations do not post back to that context.
                    var hasNext =
                        MustBeLeft ?
                        await Task.Run(() => enumerator.MoveNextAsync().AsTask()).ConfigureAwait(false) :
                        await enumerator.MoveNextAsync().ConfigureAwait(false);

                    if (!hasNext) break;

                    current = enumerator.Current;
                }
                catch (Exception caught)
                {
                    // The exception is stored rather than thrown because a yield return cannot sit
                    // inside a try block that has a catch.
                    caughtException = caught;
                    break;
                }

                yield return current;
            }
        }
        finally
        {
            // Disposal runs on normal end, on error, or when the consumer stops early, and it also
            // leaves the context when needed.
            if (MustBeLeft)
                await Task.Run(() => enumerator.DisposeAsync().AsTask()).ConfigureAwait(false);
            else
                await enumerator.DisposeAsync().ConfigureAwait(false);
        }

        // Rethrows only after disposal, keeping the original stack trace.
        if (caughtException is not null)
            ExceptionDispatchInfo.Capture(caughtException).Throw();
    }
}
