using System;
using System.Threading.Tasks;
using SylaZa.Contracts.Runs;

namespace SylaZa.Ui.Components.Feedback;

/// <summary>
/// The way one background-run finish note opens the report it closes on.
/// </summary>
/// <remarks>
/// Exactly one opener is registered at a time — the most recent window to follow replaces the
/// one before it, and hands it back only while it has not been replaced itself.
/// </remarks>
public sealed class ScheduledReportLinks
{
    private readonly System.Threading.Lock _gate = new();
    private Func<ScheduledRunEnded, Task>? _open;

    /// <summary>
    /// Registers the window's report opener, replacing the one before it.
    /// </summary>
    /// <param name="open">
    /// The opener a surface's link calls with the note it closes, shown or stored.
    /// </param>
    /// <returns>
    /// A handle that hands the opener off when the window closes — and only when the opener has
    /// still not been replaced, so a window that overlaps this one's tail keeps its own opener.
    /// </returns>
    public IDisposable Follow(Func<ScheduledRunEnded, Task> open)
    {
        ArgumentNullException.ThrowIfNull(open);

        using (_gate.EnterScope())
        {
            // The newest opener always wins; the earlier window's handle can no longer clear it,
            // because Release compares by reference.
            _open = open;
        }

        return new Releasing(this, open);
    }

    /// <summary>
    /// Opens the report the ended run was scheduled on.
    /// </summary>
    /// <param name="ended">
    /// The finish note a surface closes on.
    /// </param>
    public Task OpenAsync(ScheduledRunEnded ended)
    {
        Func<ScheduledRunEnded, Task>? open;
        using (_gate.EnterScope())
        {
            // The opener is read under the lock but invoked outside it, so a slow or re-entrant
            // opener never holds the gate.
            open = _open;
        }

        // With no window following, opening does nothing and completes at once instead of failing.
        return open?.Invoke(ended) ?? Task.CompletedTask;
    }

    private void Release(Func<ScheduledRunEnded, Task> open)
    {
        using (_gate.EnterScope())
        {
            // Reference comparison makes disposing a stale handle a no-op; disposing the current
            // one twice is also harmless.
            if (ReferenceEquals(_open, open))
            {
                _open = null;
            }
        }
    }

    private sealed class Releasing(ScheduledReportLinks links, Func<ScheduledRunEnded, Task> open)
        : IDisposable
    {
        public void Dispose() => links.Release(open);
    }
}
