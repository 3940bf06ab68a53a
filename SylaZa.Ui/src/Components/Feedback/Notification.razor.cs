using Jalronor.Sdk.Ui.Components.Feedback;
using SylaZa.Ui.Primitives.Actions;
using SylaZa.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Feedback;

/// <summary>
/// A calm announcement with dark controls. It shows an icon for its kind, a title, optional text, at most one
/// action and one link, and always the close affordance.
/// </summary>
public sealed partial class Notification : ComponentBase
{
    /// <summary>
    /// Required at compile time and by the editor; the markup shows it unconditionally as the
    /// announcement's heading.
    /// </summary>
    [Parameter, EditorRequired] public required string Title { get; set; }
    [Parameter] public string? Text { get; set; }

    /// <summary>
    /// Kind picks both the icon and the live role: only errors render with the alert role, the rest
    /// as status.
    /// </summary>
    [Parameter] public NotificationKind Kind { get; set; } = NotificationKind.Info;

    [Parameter] public NotificationAction? Action { get; set; }
    [Parameter] public NotificationLink? Link { get; set; }

    [Parameter] public EventCallback OnClose { get; set; }

    [Inject] private IStringLocalizer<Notification> Localized { get; set; } = null!;

    /// <summary>
    /// Any kind other than error or warning, including values added later, falls back to the
    /// information icon.
    /// </summary>
    private string Glyph => Kind switch
    {
        NotificationKind.Error => "status/error",
        NotificationKind.Warning => "status/warning",
        _ => "status/info",
    };
}
