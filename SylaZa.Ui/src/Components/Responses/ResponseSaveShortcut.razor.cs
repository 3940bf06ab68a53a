using Jalronor.Sdk.Ui;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace SylaZa.Ui.Components.Responses;

/// <summary>Wraps its content with the save-response shortcut (command+shift+S).</summary>
public sealed partial class ResponseSaveShortcut : ComponentBase, IHandleEvent
{
    /// <summary>The subtree already wearing the shortcut.</summary>
    [Parameter, EditorRequired]
    public required RenderFragment ChildContent { get; set; }

    /// <summary>Invoked when save pressed.</summary>
    [Parameter]
    public EventCallback OnSave { get; set; }

    [Inject]
    private Keyboard Keys { get; set; } = default!;

    /// <summary>The command save shortcut active everywhere the response can be saved.</summary>
    public static KeyShortcut Save { get; } = new() { Key = "S", Command = true, Shift = true };

    /// <summary>
    /// Delivering the event callback directly, without Blazor's default follow-up StateHasChanged,
    /// keeps a keypress from re-rendering this wrapper or its child content.
    /// </summary>
    Task IHandleEvent.HandleEventAsync(EventCallbackWorkItem item, object? arg) => item.InvokeAsync(arg);

    /// <summary>
    /// Every other key press is passed over with a completed task, so only the exact Save
    /// combination reaches OnSave.
    /// </summary>
    private Task PressAsync(KeyboardEventArgs key) => Keys.Presses(key, Save) ? OnSave.InvokeAsync() : Task.CompletedTask;
}
