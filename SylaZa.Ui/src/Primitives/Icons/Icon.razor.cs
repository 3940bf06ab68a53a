using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Jalronor.Sdk.Ui.Primitives.Icons;

namespace SylaZa.Ui.Primitives.Icons;

/// <summary>
/// One of the icons carried by the library.
/// </summary>
public sealed class Icon : ComponentBase
{
    /// <summary>
    /// Set in OnParametersSet before the first render, so BuildRenderTree never sees it unset.
    /// </summary>
    IconGlyph _glyph = default!;
    string? _drawn;

    /// <summary>
    /// What to draw - a drawing the library carries under its wwwroot, shown in the panel's two themes: a name
    /// of its folders and segments.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Name { get; set; }

    /// <summary>The step of size to draw it at.</summary>
    [Parameter]
    public IconSize Size { get; set; }

    /// <summary>
    /// What the drawing says, where it has no caption beside it. Left unsaid, the drawing hides from a reader
    /// that has no ear.
    /// </summary>
    [Parameter]
    public string? Label { get; set; }

    [Inject]
    IIconSet Glyphs { get; set; } = default!;

    string Step => Size switch
    {
        IconSize.Medium => "icon-medium",
        IconSize.Large => "icon-large",
        _ => "icon-small"
    };

    protected override void OnParametersSet()
    {
        // Ordinal compare: the set is asked again only when the name itself changes, not on every
        // parameter pass.
        if (string.Equals(_drawn, Name, StringComparison.Ordinal))
        {
            return;
        }

        _glyph = Glyphs.Glyph(Name);
        _drawn = Name;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", $"icon {Step}");
        builder.AddAttribute(2, "data-icon", Name);
        // With no label the icon is decoration: no role, and aria-hidden keeps it out of the
        // accessibility tree.
        builder.AddAttribute(3, "role", Label is null ? null : "img");
        builder.AddAttribute(4, "aria-label", Label);
        builder.AddAttribute(5, "aria-hidden", Label is null ? "true" : null);

        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "icon-light");
        // Both themes are always in the markup; which one shows is left to the icon-light and
        // icon-dark classes.
        builder.AddContent(8, new MarkupString(_glyph.Light));
        builder.CloseElement();

        builder.AddMarkupContent(9, "\n    ");

        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "icon-dark");
        builder.AddContent(12, new MarkupString(_glyph.Dark));
        builder.CloseElement();

        builder.CloseElement();
    }
}
