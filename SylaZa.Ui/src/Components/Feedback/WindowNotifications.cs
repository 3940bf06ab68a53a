using Jalronor.Sdk.Ui.Components.Feedback;
using System.Collections.Concurrent;

namespace SylaZa.Ui.Components.Feedback;

/// <summary>
/// The shared window-announcement channel. A single service serves every window: any part of the client reports
/// information, warning, or error, and the window shows it. Warnings and errors stay until the window closes them;
/// information disappears by itself. The announcements are shared state and carry no window identity.
/// </summary>
public sealed class WindowNotifications : IDisposable
{
    /// <summary>How long an information announcement stays shown.</summary>
    public static readonly TimeSpan InfoLifetime = TimeSpan.FromSeconds(10);

    private readonly TimeProvider _clock;
    /// <summary>
    /// One gate guards both the list and the timer map so a timer firing during Show or Close sees
    /// them consistent.
    /// </summary>
    private readonly Lock _gate = new();
    private readonly List<WindowNotification> _shown = [];
    /// <summary>
    /// Holds timers for information announcements only; an entry is removed whenever its
    /// announcement is closed.
    /// </summary>
    private readonly Dictionary<Guid, ITimer> _timers = [];

    public WindowNotifications(TimeProvider clock)
    {
        ArgumentNullException.ThrowIfNull(clock);
        _clock = clock;
    }

    /// <summary>The announcements currently on screen, in the order they appeared.</summary>
    public IReadOnlyList<WindowNotification> Shown
    {
        get
        {
            using (_gate.EnterScope())
            {
                // Returns a copy so callers can enumerate while timers or other callers change the
                // list.
                return [.. _shown];
            }
        }
    }

    /// <summary>Raised whenever the set changes, so the window can redraw.</summary>
    public event EventHandler? Changed;

    /// <summary>Shows an announcement; information ones fade away on their own, the rest wait for a close.</summary>
    public WindowNotification Show(NotificationKind kind, string title, string? text = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(title);
        var notification = new WindowNotification
        {
            Id = Guid.NewGuid(),
            Kind = kind,
            Title = title,
            Text = text,
        };
        using (_gate.EnterScope())
        {
            _shown.Add(notification);
            if (kind == NotificationKind.Info)
            {
                // One-shot timer: a due time of ten seconds and an infinite period, so the timer
                // fires once and calls Close.
                _timers[notification.Id] = _clock.CreateTimer(
                    _ => Close(notification.Id),
                    null,
                    InfoLifetime,
                    Timeout.InfiniteTimeSpan);
            }
        }
        // Raised outside the lock so handlers can read Shown or call Close without re-entering the
        // gate.
        Changed?.Invoke(this, EventArgs.Empty);
        return notification;
    }

    /// <summary>Removes an announcement; unknown identifiers are ignored.</summary>
    public void Close(Guid id)
    {
        bool removed;
        using (_gate.EnterScope())
        {
            // Removal and timer disposal happen under one lock, so a closed announcement's timer
            // cannot outlive it.
            removed = _shown.RemoveAll(notification => notification.Id == id) > 0;
            if (_timers.Remove(id, out var timer))
            {
                timer.Dispose();
            }
        }
        // No event for unknown or already closed identifiers, e.g. a timer firing after a manual
        // close.
        if (removed)
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Stops any pending lifetime timers.</summary>
    public void Dispose()
    {
        using (_gate.EnterScope())
        {
            // Announcements stay in the list; only pending timers stop, so information shown at
            // disposal never clears itself.
            foreach (var timer in _timers.Values)
            {
                timer.Dispose();
            }
            _timers.Clear();
        }
    }
}
