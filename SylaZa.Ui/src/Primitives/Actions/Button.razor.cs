using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Primitives.Actions;
using SylaZa.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SylaZa.Ui.Primitives.Actions;

/// <summary>
/// A push button with its label, and perhaps an icon before it. It refuses the click while disabled or busy; with
/// a shortcut, a tooltip tells the key.
/// </summary>
public sealed class Button : ComponentBase
{
    /// <summary>What the button says.</summary>
    [Parameter, EditorRequired] public required string Label { get; set; }

    [Parameter] public EventCallback OnClick { get; set; }

    /// <summary>How strongly the button asks to be taken.</summary>
    [Parameter] public ButtonVariant Variant { get; set; }

    [Parameter] public bool Disabled { get; set; }

    /// <summary>Whether what the button started is still running: it refuses the click and says it is busy.</summary>
    [Parameter] public bool Busy { get; set; }

    /// <summary>A glyph drawn before the label.</summary>
    [Parameter] public string? Icon { get; set; }

    /// <summary>The key that does the same; shown in the tooltip. The caller binds the key itself.</summary>
    [Parameter] public KeyShortcut? Shortcut { get; set; }

    [Parameter] public TooltipPlacement? TooltipPlacement { get; set; }

    /// <summary>Whether the label may fold away, leaving the icon, where room is short.</summary>
    [Parameter] public bool Folds { get; set; }

    /// <summary>Other attributes (data-action...), put on the native button.</summary>
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? Attributes { get; set; }

    [Inject] Keyboard Keys { get; set; } = default!;

    bool Refuses => Disabled || Busy;

    Task Take() => Refuses ? Task.CompletedTask : OnClick.InvokeAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Shortcut is { } shortcut)
        {
            builder.OpenComponent<Tooltip>(0);
            builder.AddComponentParameter(1, "Text", Label);
            builder.AddComponentParameter(2, "Shortcut", Keys.Write(shortcut));
            builder.AddComponentParameter(3, "Placement", TooltipPlacement);
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)DrawButton);
            builder.CloseComponent();
        }
        else
        {
            DrawButton(builder);
        }
    }

    void DrawButton(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "button");
        builder.AddMultipleAttributes(11, Attributes);
        builder.AddAttribute(12, "type", "button");
        builder.AddAttribute(13, "class", $"button button-{Variant.ToString().ToLowerInvariant()}{(Folds ? " button-folds" : null)}");
        builder.AddAttribute(14, "disabled", Disabled);
        builder.AddAttribute(15, "aria-busy", Busy ? "true" : null);
        builder.AddAttribute(16, "aria-keyshortcuts", Shortcut is { } shortcut ? Keys.Aria(shortcut) : null);
        builder.AddAttribute(17, "aria-label", Folds ? Label : null);
        builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Take));
        if (!string.IsNullOrEmpty(Icon))
        {
            builder.OpenComponent<Icons.Icon>(19);
            builder.AddComponentParameter(20, "Name", Icon);
            builder.CloseComponent();
        }
        builder.OpenElement(21, "span");
        builder.AddAttribute(22, "class", "button-label");
        builder.AddContent(23, Label);
        builder.CloseElement();
        builder.CloseElement();
    }
}
