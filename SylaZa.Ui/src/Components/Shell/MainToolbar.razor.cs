using SylaZa.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Feedback;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SylaZa.Ui.Components.Shell;

/// <summary>
/// The persistent toolbar pinned to the top edge of every main editor - project switcher
/// at the left, project actions at the right - with the editor page below it.
/// </summary>
/// <remarks>
/// An optional <see cref="Color" /> draws a fading strip of it, for a project that wants one.
/// </remarks>
public sealed class MainToolbar : ComponentBase
{
    /// <summary>
    /// The scoped-CSS attribute is added to every element by hand, because a component built in
    /// code gets no automatic scope marker and the scoped styles would not match it.
    /// </summary>
    private const string Scope = "b-5vd5lshhdi";

    /// <summary>The project's color to tint the toolbar with, or <c>null</c> for none.</summary>
    [Parameter]
    public ProjectColor? Color { get; set; }

    /// <summary>The toolbar's project switcher, leading the row.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>Project actions, pushed to the row's trailing edge.</summary>
    [Parameter]
    public RenderFragment? End { get; set; }

    /// <summary>
    /// Builds the class from the enum member's name in lower case. Renaming a ProjectColor member
    /// therefore changes the class, and the stylesheet must follow.
    /// </summary>
    private static string Tint(ProjectColor color) => "main-toolbar-gradient-" + color.ToString().ToLowerInvariant();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "main-toolbar");
        builder.AddAttribute(2, "role", "banner");
        builder.AddAttribute(3, Scope);

        // The strip is drawn only when a color is set; it is aria-hidden because it is decoration
        // alone.
        if (Color is { } color)
        {
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "main-toolbar-gradient " + Tint(color));
            builder.AddAttribute(6, "aria-hidden", "true");
            builder.AddAttribute(7, Scope);
            builder.CloseElement();
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "main-toolbar-start");
        builder.AddAttribute(10, Scope);
        builder.AddContent(11, ChildContent);
        builder.CloseElement();

        // The trailing container is left out entirely when End is null, rather than rendered
        // empty.
        if (End is not null)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "main-toolbar-end");
            builder.AddAttribute(14, Scope);
            builder.AddContent(15, End);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
