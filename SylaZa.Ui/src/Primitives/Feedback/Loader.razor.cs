using SylaZa.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Primitives.Feedback;

/// <summary>
/// What is shown while something takes longer than the blink of an eye: a turning icon.
///
/// <para>
/// Told with text beside it, the same each time - there is nothing more to say, there is only
/// time to spend.
/// </para>
/// </summary>
public sealed class Loader : ComponentBase
{
    /// <summary>Whether it is large - for a whole panel, where a small one would be lost in the wait.</summary>
    [Parameter]
    public bool Large { get; set; }

    [Inject]
    IStringLocalizer<Loader> Text { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", $"loader {(Large ? "loader-large" : null)}");
        // A status role, so the loading text beside the icon is announced when the loader appears.
        builder.AddAttribute(2, "role", "status");

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "loader-turn");
        builder.OpenComponent<Icon>(5);
        // Each size has its own drawing, each needing a light and a dark file in the icon set.
        builder.AddComponentParameter(6, nameof(Icon.Name), Large ? "loaderLarge" : "loader");
        builder.CloseComponent();
        builder.CloseElement();

        // Plain whitespace between the icon and the text, kept as it would be in markup.
        builder.AddMarkupContent(7, "\n    ");

        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "loader-text");
        builder.AddContent(10, Text["Loader_Loading"].Value);
        builder.CloseElement();

        builder.CloseElement();
    }
}
