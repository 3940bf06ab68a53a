using SylaZa.Ui.Primitives.Feedback;
using SylaZa.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SylaZa.Ui.Primitives.Actions;

/// <summary>
/// The icon-only rectangular button sitting in a toolbar: a glyph from
/// <see cref="Icons.Icon"/>, no label. The label is still there — the native button's
/// <c>aria-label</c> for a screen reader, and the text of the <see cref="Tooltip"/> wrapped
/// around it for a pointer resting on it — so removing the text costs no one who cannot see
/// the picture.
/// </summary>
public sealed class ToolbarButton : ComponentBase
{
    /// <summary>
    /// The name of the glyph to draw.
    /// </summary>
    /// <remarks>
    /// Names the <b>role</b>, not the shape — <c>"new-tab"</c>, not <c>"plus"</c> — so a
    /// theme can swap the picture without the toolbar learning a new name.
    /// </remarks>
    [Parameter, EditorRequired]
    public required string Icon { get; set; }

    /// <summary>
    /// What the button says — the <c>aria-label</c> a screen reader reads, and the
    /// tooltip its floater shows.
    /// </summary>
    /// <remarks>
    /// It is the <i>only</i> label there is: an icon carries no words, so omitting it
    /// leaves a button with no name at all — never a working one.
    /// </remarks>
    [Parameter, EditorRequired] public required string Label { get; set; }

    /// <summary>
    /// The keyboard shortcut the tooltip shows alongside <see cref="Label"/>
    /// (<c>"New request (Ctrl+N)"</c>) — the glyph's own invitation to learn the
    /// accelerator (<see cref="Tooltip.Shortcut"/>).
    /// </summary>
    /// <remarks>
    /// Display text only: this button binds no key itself, the caller binds the keydown.
    /// Omit it and the button simply has no accelerator to advertise.
    /// </remarks>
    [Parameter] public string? Shortcut { get; set; }

    /// <summary>
    /// Whether the button refuses the click. Never hidden, never removed — that would
    /// read as gone, not refusing.
    /// </summary>
    /// <remarks>
    /// Sets <c>aria-disabled</c> on the native button so assistive technology knows, and
    /// <see cref="Take"/> swallows the click while it holds.
    /// </remarks>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>
    /// Raised when the user takes the button — unless <see cref="Disabled"/> says "never",
    /// in which case the click is swallowed before it can fire.
    /// </summary>
    [Parameter] public EventCallback OnClick { get; set; }

    /// <summary>
    /// The guard sits here, not on the element: the native disabled attribute is never set, so the
    /// button stays focusable and its tooltip still shows, and only the callback is skipped.
    /// </summary>
    private Task Take() => Disabled ? Task.CompletedTask : OnClick.InvokeAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The tooltip wraps the button, so Label is handed to both: once as the floater's text,
        // once as the aria-label below.
        builder.OpenComponent<Tooltip>(0);
        builder.AddComponentParameter(1, "Text", Label);
        builder.AddComponentParameter(2, "Shortcut", Shortcut);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(4, "button");
            content.AddAttribute(5, "type", "button");
            content.AddAttribute(6, "class", "toolbar-button");
            content.AddAttribute(7, "aria-label", Label);
            // A null value makes Blazor omit the attribute entirely, so an enabled button carries
            // no aria-disabled rather than "false".
            content.AddAttribute(8, "aria-disabled", Disabled ? "true" : null);
            // Bound through Take, never straight to OnClick, so the Disabled check runs on every
            // click.
            content.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Take));
            // Sequence 10 is skipped; numbers need only rise within this fragment, and changing
            // them between builds forces a rebuild instead of a diff.
            content.OpenComponent<Icons.Icon>(11);
            content.AddComponentParameter(12, "Name", Icon);
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
