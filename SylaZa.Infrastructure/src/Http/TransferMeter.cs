/*
 * Accumulates the byte counts of one exchange into a TransferProgress snapshot and hands copies to
 * the optional progress sink. Reports are throttled by elapsed time unless a step forces one.
 * Sent, Receiving and Received also invoke the optional flowing callback.
 */
using SylaZa.Contracts.Sending;

namespace SylaZa.Infrastructure.Http;

/// <summary>
/// The bytes of one exchange as they go, reported at most once per interval; the start of
/// either direction and the end are always told.
/// </summary>
internal sealed class TransferMeter(
    IProgress<TransferProgress>? progress,
    TimeProvider clock,
    Action? flowing = null)
{
    public static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(100);

    private readonly Lock gate = new();
    private readonly Action? flowing = flowing;
    private TransferProgress now = new();
    private long toldAt;

    public long ReceivedSoFar
    {
        get
        {
            using (gate.EnterScope())
            {
                return now.Received;
            }
        }
    }

    /// <summary>
    /// Replaces the whole snapshot, so counts from any earlier exchange are discarded.
    /// </summary>
    public void Sending(long? toSend) => Tell(_ => new TransferProgress { ToSend = toSend }, force: true);

    public void Sent(long bytes)
    {
        flowing?.Invoke();
        Tell(
            now => now with
            {
                Sent = now.Sent + bytes
            },
            force: false);
    }

    /// <summary>
    /// Received restarts at 0, so bytes counted before this call are not carried into the new
    /// total.
    /// </summary>
    public void Receiving(long? toReceive)
    {
        flowing?.Invoke();
        Tell(
            now => now with
            {
                Receiving = true,
                Received = 0,
                ToReceive = toReceive
            },
            force: true);
    }

    public void Received(long bytes)
    {
        flowing?.Invoke();
        Tell(
            now => now with
            {
                Received = now.Received + bytes
            },
            force: false);
    }

    public void Done() => Tell(now => now, force: true);

    private void Tell(Func<TransferProgress, TransferProgress> change, bool force)
    {
        TransferProgress told;
        using (gate.EnterScope())
        {
            // The change is applied even when nothing is reported, so ReceivedSoFar stays accurate
            // without a sink.
            now = change(now);
            // With the 100 ms interval, Sent calls 30 ms and 60 ms after the last report are only
            // counted; one at 110 ms is told.
            if (progress is null || (!force && clock.GetElapsedTime(toldAt) < Interval))
            {
                return;
            }

            toldAt = clock.GetTimestamp();
            told = now;
        }

        // Reported after leaving the lock, so the sink runs without holding gate.
        progress!.Report(told);
    }
}
