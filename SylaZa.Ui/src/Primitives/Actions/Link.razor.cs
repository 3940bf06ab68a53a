using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SylaZa.Ui.Primitives.Actions;

/// <summary>An action that reads as a link in running text: a native button drawn as text.</summary>
public sealed class Link : ComponentBase
{
    [Parameter, EditorRequired] public required string Label { get; set; }

    [Parameter] public EventCallback OnClick { get; set; }

    [Parameter] public bool Disabled { get; set; }

    /// <summary>Other attributes (data-action...), put on the native button.</summary>
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? Attributes { get; set; }

    Task Take() => Disabled ? Task.CompletedTask : OnClick.InvokeAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddMultipleAttributes(1, Attributes);
        builder.AddAttribute(2, "type", "button");
        builder.AddAttribute(3, "class", "link");
        builder.AddAttribute(4, "disabled", Disabled);
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Take));
        builder.AddContent(6, Label);
        builder.CloseElement();
    }
}
