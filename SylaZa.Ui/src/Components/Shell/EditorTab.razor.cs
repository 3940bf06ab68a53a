using SylaZa.Contracts.Requests;
using SylaZa.Ui.Components.Requests;
using SylaZa.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Shell;

/// <summary>
/// One element on the tab strip: the request's method and name, asterisk where the copy held in the editor has not
/// been saved, an X to let go of it that draws its own box on hover, and the line at its foot.
/// </summary>
public sealed class EditorTab : ComponentBase
{
    /// <summary>The value of <c>MouseEvent.button</c> for the middle button: the wheel, which closes the tab under it.</summary>
    private const long MiddleButton = 1;

    /// <summary>This element's id among the strip's — the selected element's id is what the panel is labelled by.</summary>
    [Parameter, EditorRequired] public required string Id { get; set; }

    /// <summary>The request the element names, laid on it as <c>data-request</c>.</summary>
    [Parameter, EditorRequired] public required Guid Request { get; set; }

    /// <summary>The name laid on the element.</summary>
    [Parameter, EditorRequired] public required string Name { get; set; }

    /// <summary>The method laid before the name.</summary>
    [Parameter, EditorRequired] public required RequestMethod Method { get; set; }

    /// <summary>
    /// Whether the copy held in the editor has a change it has not saved, which is what the asterisk after the name
    /// says.
    /// </summary>
    [Parameter] public bool Modified { get; set; }

    /// <summary>
    /// Whether the strip is showing the element's panel now.
    /// </summary>
    [Parameter] public bool Selected { get; set; }

    /// <summary>Asks the strip to show the element's panel.</summary>
    [Parameter] public EventCallback OnSelect { get; set; }

    /// <summary>Lets the request go away, without asking.</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    [Inject] private IStringLocalizer<EditorTab> Text { get; set; } = null!;

    /// <summary>Let go of the request with the middle button, as a browser's own tabs go.</summary>
    private Task ReleasedAsync(MouseEventArgs released) =>
        released.Button == MiddleButton ? OnClose.InvokeAsync() : Task.CompletedTask;

    /// <summary>
    /// Only the selected element is reachable by Tab (tabindex 0); the rest take -1 so the strip is
    /// one stop in the tab order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", Id);
        // When not selected the interpolation leaves a trailing space in the class, which is
        // harmless.
        builder.AddAttribute(2, "class", $"editor-tab {(Selected ? "editor-tab-selected" : null)}");
        builder.AddAttribute(3, "role", "tab");
        builder.AddAttribute(4, "tabindex", Selected ? "0" : "-1");
        builder.AddAttribute(5, "aria-selected", Selected ? "true" : "false");
        builder.AddAttribute(6, "data-request", Request);
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSelect));
        // The close on the middle button is taken on mouseup, since onclick is where the select
        // lives; a left release does nothing here.
        builder.AddAttribute(8, "onmouseup", EventCallback.Factory.Create<MouseEventArgs>(this, ReleasedAsync));

        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "editor-tab-content");

        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "editor-tab-label");
        builder.OpenComponent<RequestMethodText>(13);
        builder.AddComponentParameter(14, "Method", Method);
        builder.CloseComponent();

        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "editor-tab-title");
        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "editor-tab-name");
        builder.AddContent(19, Name);
        builder.CloseElement();
        // The asterisk is only written while Modified is true, so a saved copy has no extra span.
        if (Modified)
        {
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "editor-tab-modified");
            builder.AddContent(22, "*");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(23, "button");
        builder.AddAttribute(24, "type", "button");
        builder.AddAttribute(25, "class", "editor-tab-close");
        // The X is taken out of the tab order; keyboard closing goes through the strip's shortcut
        // instead.
        builder.AddAttribute(26, "tabindex", "-1");
        builder.AddAttribute(27, "aria-label", Text["EditorTab_Close"].Value);
        builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
        // Propagation is stopped so clicking the X does not also reach the element's onclick and
        // select the request being closed.
        builder.AddEventStopPropagationAttribute(29, "onclick", true);

        // Both icons are always written; which one shows, at rest or on hover, is left to the two
        // classes.
        builder.OpenElement(30, "span");
        builder.AddAttribute(31, "class", "editor-tab-close-rest");
        builder.OpenComponent<Icon>(32);
        builder.AddComponentParameter(33, "Name", "general/closeSmall");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(34, "span");
        builder.AddAttribute(35, "class", "editor-tab-close-hover");
        builder.OpenComponent<Icon>(36);
        builder.AddComponentParameter(37, "Name", "general/closeSmallHovered");
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(38, "span");
        builder.AddAttribute(39, "class", "editor-tab-underline");
        builder.CloseElement();

        builder.CloseElement();
    }
}
