using Jalronor.Sdk.Ui.Primitives.Actions;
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
    [Parameter]
    public string? Icon { get; set; }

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
    /// <summary>Where the tooltip shows; null: where the tooltip puts it.</summary>
    [Parameter] public TooltipPlacement? TooltipPlacement { get; set; }

    /// <summary>For a button that opens a menu: whether the menu is open (aria-expanded); null: it opens none.</summary>
    [Parameter] public bool? Expanded { get; set; }

    /// <summary>Whether the button opens a menu: it says so (aria-haspopup) and draws a chevron.</summary>
    [Parameter] public bool Dropdown { get; set; }

    /// <summary>Whether the label is written beside the icon, not only told.</summary>
    [Parameter] public bool ShowsLabel { get; set; }

    /// <summary>Other attributes (data-action, aria-keyshortcuts...), put on the native button.</summary>
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? Attributes { get; set; }

    /// <summary>The native button, for a popup that opens from it and gives the focus back to it.</summary>
    public ElementReference Element { get; private set; }

    private Task Take() => Disabled ? Task.CompletedTask : OnClick.InvokeAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The tooltip wraps the button, so Label is handed to both: once as the floater's text,
        // once as the aria-label below.
        builder.OpenComponent<Tooltip>(0);
        builder.AddComponentParameter(1, "Text", Label);
        builder.AddComponentParameter(2, "Shortcut", Shortcut);
        builder.AddComponentParameter(3, "Placement", TooltipPlacement);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(5, "button");
            content.AddMultipleAttributes(6, Attributes);
            content.AddAttribute(7, "type", "button");
            content.AddAttribute(8, "class", "toolbar-button");
            content.AddAttribute(9, "aria-label", Label);
            // A null value makes Blazor omit the attribute entirely, so an enabled button carries
            // no aria-disabled rather than "false".
            content.AddAttribute(10, "aria-disabled", Disabled ? "true" : null);
            content.AddAttribute(11, "aria-haspopup", Dropdown ? "menu" : null);
            content.AddAttribute(12, "aria-expanded", Expanded is { } expanded ? (expanded ? "true" : "false") : null);
            // Bound through Take, never straight to OnClick, so the Disabled check runs on every
            // click.
            content.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Take));
            content.AddElementReferenceCapture(21, button => Element = button);
            if (!string.IsNullOrEmpty(Icon))
            {
                content.OpenComponent<Icons.Icon>(14);
                content.AddComponentParameter(15, "Name", Icon);
                content.CloseComponent();
            }
            if (ShowsLabel)
            {
                content.OpenElement(16, "span");
                content.AddAttribute(17, "class", "toolbar-button-label");
                content.AddContent(18, Label);
                content.CloseElement();
            }
            if (Dropdown)
            {
                content.OpenComponent<Icons.Icon>(19);
                content.AddComponentParameter(20, "Name", "general/chevronDown");
                content.CloseComponent();
            }
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
