using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SylaZa.Ui.Components.Shell;

/// <summary>
/// The persistent status bar pinned to the bottom edge of the window, below every pane.
/// </summary>
/// <remarks>
/// Pure chrome with a full-width slot for the breadcrumb of the active file.
/// </remarks>
public sealed class StatusBar : ComponentBase
{
    /// <summary>
    /// The scoped-CSS attribute, set by hand on each element because this component builds its
    /// markup in code.
    /// </summary>
    private const string Scope = "b-mtjzxprn8g";

    /// <summary>
    /// The <c>a / b / c</c> trail of the symbol the active file is inside, or just its
    /// filename. <c>null</c> or empty keeps the bar empty.
    /// </summary>
    [Parameter]
    public string? Breadcrumb { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "footer");
        builder.AddAttribute(1, "class", "status-bar");
        builder.AddAttribute(2, "role", "contentinfo");
        builder.AddAttribute(3, Scope);

        // An empty or null breadcrumb renders only the empty footer, so the bar keeps its place.
        if (!string.IsNullOrEmpty(Breadcrumb))
        {
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "status-bar-breadcrumb");
            builder.AddAttribute(6, Scope);
            builder.AddContent(7, Breadcrumb);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
