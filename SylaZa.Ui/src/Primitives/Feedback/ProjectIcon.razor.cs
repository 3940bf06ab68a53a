using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SylaZa.Ui.Primitives.Feedback;

/// <summary>
/// A project's icon: its initials standing on the backdrop given it. Hidden from a reader that has no ear.
/// </summary>
public sealed class ProjectIcon : ComponentBase
{
    /// <summary>The letters on the backdrop - the project's initials. Required.</summary>
    [Parameter, EditorRequired]
    public required string Initials { get; set; }

    /// <summary>The colour behind it, named not by its shade but by its family.</summary>
    [Parameter, EditorRequired]
    public required ProjectColor Color { get; set; }

    /// <summary>The step of size - a row's, a panel's.</summary>
    [Parameter]
    public ProjectIconSize Size { get; set; }

    /// <summary>
    /// Any size but Large draws small.
    /// </summary>
    string Step => Size is ProjectIconSize.Large
        ? "project-icon-large"
        : "project-icon-small";

    /// <summary>
    /// The class is built from the enum member's name: a member Blue gives "project-icon-blue", so
    /// each member needs a matching style.
    /// </summary>
    string Colour => $"project-icon-{Color.ToString().ToLowerInvariant()}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", $"project-icon {Step} {Colour}");
        // The initials say nothing a reader can use, so the badge is kept out of the accessibility
        // tree.
        builder.AddAttribute(2, "aria-hidden", "true");
        builder.AddContent(3, Initials);
        builder.CloseElement();
    }
}
