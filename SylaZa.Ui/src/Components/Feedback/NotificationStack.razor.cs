using Microsoft.AspNetCore.Components;

namespace SylaZa.Ui.Components.Feedback;

/// <summary>
/// Stacked announcements, read out politely. The host supplies the set and the close callback; nothing is
/// rendered while the set is empty.
/// </summary>
public sealed partial class NotificationStack : ComponentBase
{
    /// <summary>
    /// Rendering iterates this list directly, so the host hands over a snapshot rather than a list
    /// it keeps mutating.
    /// </summary>
    [Parameter, EditorRequired] public required IReadOnlyList<WindowNotification> Notifications { get; set; }
    /// <summary>
    /// Receives the identifier of the closed announcement; the stack itself removes nothing.
    /// </summary>
    [Parameter] public EventCallback<Guid> OnClose { get; set; }
}
