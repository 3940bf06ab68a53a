// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Storage), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>The app's pending writes, awaited when the container that made it is disposed.</summary>
internal sealed class DesktopPendingWriters : IDesktopPendingWriters, IAsyncDisposable
{
    private readonly Lock _gate = new();
    private readonly HashSet<Task> _pending = [];

    public void Track(Task write)
    {
        ArgumentNullException.ThrowIfNull(write);
        lock (_gate)
        {
            if (!write.IsCompleted)
            {
                _pending.Add(write);
            }
        }
        _ = write.ContinueWith(done => { lock (_gate) { _pending.Remove(done); } }, TaskScheduler.Default);
    }

    public async Task WhenWrittenAsync()
    {
        Task[] pending;
        lock (_gate)
        {
            pending = [.. _pending];
        }
        try
        {
            await Task.WhenAll(pending).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // A failed write was reported by its writer; waiting is all that is asked here.
        }
    }

    public async ValueTask DisposeAsync() => await WhenWrittenAsync().ConfigureAwait(false);
}
