// Stand-in for the maker's desktop UI kit (Jalronor.Sdk.Desktop.Ui): written from its callers in SylaZa.Ui.
using Jalronor.Sdk.Ui.Components.Feedback;

namespace Jalronor.Sdk.Desktop.Ui.Components.Feedback;

/// <summary>
/// The notifications one window shows, newest last. A notification with the key of one shown
/// takes its place; one with an empty key is always shown anew.
/// </summary>
public sealed class WindowNotificationCentre
{
    private readonly object _gate = new();
    private IReadOnlyList<NotificationItem> _shown = [];
    private int _unkeyed;

    /// <summary>Raised after the notifications shown change.</summary>
    public event Action? Changed;

    /// <summary>The notifications shown, oldest first.</summary>
    public IReadOnlyList<NotificationItem> Shown => _shown;

    /// <summary>Shows <paramref name="notification"/>, in place of one with its key.</summary>
    public void Show(NotificationItem notification)
    {
        ArgumentNullException.ThrowIfNull(notification);
        lock (_gate)
        {
            if (string.IsNullOrEmpty(notification.Key))
            {
                notification = notification with { Key = $"window-notification-{++_unkeyed}" };
            }

            var key = notification.Key;
            _shown = [.. _shown.Where(shown => shown.Key != key), notification];
        }

        Changed?.Invoke();
    }

    /// <summary>Closes the notification with <paramref name="key"/>.</summary>
    public void Close(string key)
    {
        lock (_gate)
        {
            _shown = [.. _shown.Where(shown => shown.Key != key)];
        }

        Changed?.Invoke();
    }
}
