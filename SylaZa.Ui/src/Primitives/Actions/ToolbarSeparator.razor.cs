/*
 * Draws one empty span, shaped only by the toolbar-separator class, with no parameters or state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SylaZa.Ui.Primitives.Actions;

/// <summary>The thin upright line between groups of toolbar buttons.</summary>
public sealed class ToolbarSeparator : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "toolbar-separator");
        // The separator role with a vertical orientation lets screen readers announce a divider
        // between button groups instead of skipping an empty span.
        builder.AddAttribute(2, "role", "separator");
        builder.AddAttribute(3, "aria-orientation", "vertical");
        builder.CloseElement();
    }
}
