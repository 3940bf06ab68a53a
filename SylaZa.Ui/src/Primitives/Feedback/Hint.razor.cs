using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SylaZa.Ui.Primitives.Feedback;

/// <summary>
/// What is to be filled in, said small under a control: the slug that will travel in the address, the public key
/// that will verify.
/// </summary>
public sealed class Hint : ComponentBase
{
    /// <summary>What is said. Required.</summary>
    [Parameter, EditorRequired]
    public required string Text { get; set; }

    /// <summary>
    /// Whether what is filled in cannot be used. The line turns red, and what it says is announced as a status.
    /// </summary>
    [Parameter]
    public bool Error { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", $"hint {(Error ? "hint-error" : null)}");
        // Only an error is announced; a plain hint gets no role and is read only as the
        // description of its control.
        builder.AddAttribute(2, "role", Error ? "status" : null);
        builder.AddContent(3, Text);
        builder.CloseElement();
    }
}
