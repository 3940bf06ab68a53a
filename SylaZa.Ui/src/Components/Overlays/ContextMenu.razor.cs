using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SylaZa.Ui.Components.Overlays;

/// <summary>A <see cref="Popup"/> of lines alone, with no header, as wide as its lines.</summary>
public sealed class ContextMenu : ComponentBase
{
    [Parameter, EditorRequired] public required IReadOnlyList<PopupLine> Lines { get; set; }

    [Parameter, EditorRequired] public required string Label { get; set; }

    /// <summary>The id of the element the menu opens from.</summary>
    [Parameter] public string? AnchorId { get; set; }

    [Parameter] public EventCallback<PopupLine> OnChoose { get; set; }

    [Parameter] public EventCallback OnClose { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Popup>(0);
        builder.AddComponentParameter(1, nameof(Popup.Lines), Lines);
        builder.AddComponentParameter(2, nameof(Popup.Label), Label);
        builder.AddComponentParameter(3, nameof(Popup.AnchorId), AnchorId);
        builder.AddComponentParameter(4, nameof(Popup.OnChoose), OnChoose);
        builder.AddComponentParameter(5, nameof(Popup.OnClose), OnClose);
        builder.CloseComponent();
    }
}
