namespace SylaZa.Ui.Components.Requests;

using Jalronor.Sdk.Ui;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

/// <summary>
/// The keyboard's road to sending the request — a keydown the whole pane bears, wherever the keys
/// came from: a control inside that stole focus and showed the key as typed, or the pasteboard,
/// which never had it. The pane is where the command lives; the two routes to it landed inside it,
/// and can land nowhere else.
/// </summary>
public sealed class RequestSendShortcut : ComponentBase, IHandleEvent
{
    /// <summary>The pane itself and whatever it offers to press.</summary>
    [Parameter, EditorRequired]
    public required RenderFragment ChildContent { get; set; }

    /// <summary>What the pane sends — the toolbar's button, by the other road.</summary>
    [Parameter]
    public EventCallback OnSend { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Inject] private Keyboard Keys { get; set; } = null!;

    // A keystroke changes nothing this component shows, so it does not render again after one.
    Task IHandleEvent.HandleEventAsync(EventCallbackWorkItem item, object? arg)
        => item.InvokeAsync(arg);

    /// <summary>
    /// A disabled shortcut or any other key completes at once, without sending.
    /// </summary>
    private Task PressAsync(KeyboardEventArgs key)
        => Disabled || !Keys.Presses(key, RequestShortcuts.Send) ? Task.CompletedTask : OnSend.InvokeAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "request-send-shortcut");
        // Bound on the wrapper, so keydowns that bubble up from any child control inside it are
        // seen here.
        builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, PressAsync));
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}
