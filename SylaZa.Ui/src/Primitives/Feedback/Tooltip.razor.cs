using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SylaZa.Ui.Primitives.Feedback;

/// <summary>
/// The name of a control and the key that drives it, shown once the pointer or the focus rests on it.
///
/// <para>
/// Does without the browser's own title: this one has its own face and its own colours, and what is held down
/// is said too.
/// </para>
/// </summary>
public sealed class Tooltip : ComponentBase, IDisposable
{
    /// <summary>How long it rests on a control before it is told - the browser's own, so a moment shares its beat.</summary>
    internal static readonly TimeSpan TheMoment = TimeSpan.FromMilliseconds(500);

    /// <summary>
    /// The pending wait, if any; a new hover or focus cancels the previous one first.
    /// </summary>
    CancellationTokenSource? _waiting;

    bool _shown;

    /// <summary>What it says, in words. Required.</summary>
    [Parameter, EditorRequired]
    public required string Text { get; set; }

    /// <summary>The key that drives it - what is held down: <c>Ctrl + T</c>, <c>/</c>. Shown in its own, since it is not words.</summary>
    [Parameter]
    public string? Shortcut { get; set; }

    /// <summary>The control being named - the icon, the button, the wordmark. Required.</summary>
    /// <summary>Where the tip shows beside the control; null: above.</summary>
    [Parameter]
    public TooltipPlacement? Placement { get; set; }

    [Parameter, EditorRequired]
    public required RenderFragment ChildContent { get; set; }

    /// <summary>The clock the moment is timed by.</summary>
    [Inject]
    TimeProvider Clock { get; set; } = default!;

    public void Dispose() => Cancel();

    async Task Wait()
    {
        // Hovering while focused, or the other way round, does not restart the wait or hide the
        // tip.
        if (_shown)
        {
            // Shown already: there is nothing to wait for.
            return;
        }

        // Cancel before starting again, so only the latest wait can ever show the tip.
        Cancel();
        _waiting = new CancellationTokenSource();
        var waiting = _waiting.Token;

        try
        {
            // Timed by the injected clock, so a test can move time without the real half-second.
            await Task.Delay(TheMoment, Clock, waiting);
        }
        catch (OperationCanceledException)
        {
            // Left before the moment was out: nothing is said at all.
            return;
        }

        // Reached only if the wait ran out uncancelled, hence the explicit re-render from this
        // async path.
        _shown = true;
        await InvokeAsync(StateHasChanged);
    }

    void Key(KeyboardEventArgs key)
    {
        // Escape hides the tip while pointer or focus stays on the control.
        if (key.Key is "Escape")
        {
            Hide();
        }
    }

    void Hide()
    {
        // Cancelling also drops a pending wait, so leaving before the moment means the tip never
        // shows.
        Cancel();
        _shown = false;
    }

    void Cancel()
    {
        _waiting?.Cancel();
        // Disposed right after cancelling and dropped; the token already handed to Task.Delay
        // stays cancelled.
        _waiting?.Dispose();
        _waiting = null;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "tooltip-anchor");
        // With no stylesheet here, the tip is placed by these styles: over the page, not in the line.
        builder.AddAttribute(19, "style", "position:relative;display:inline-block");
        builder.AddAttribute(2, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, Wait));
        builder.AddAttribute(3, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, Hide));
        // Pressing the control hides the tip, so it does not sit over what the press opens.
        builder.AddAttribute(4, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, Hide));
        builder.AddAttribute(5, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, Wait));
        builder.AddAttribute(6, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, Hide));
        builder.AddAttribute(7, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, Key));
        builder.AddContent(8, ChildContent);

        // The tip is only in the markup while shown, never hidden by style.
        if (_shown)
        {
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "tooltip");
            builder.AddAttribute(11, "role", "tooltip");
            builder.AddAttribute(18, "data-placement", Placement?.ToString().ToLowerInvariant());
            builder.AddAttribute(20, "style", "position:absolute;left:0;top:100%;z-index:1500;white-space:nowrap;pointer-events:none;padding:.1em .4em;background:InfoBackground;color:InfoText;border:1px solid GrayText");

            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "tooltip-text");
            builder.AddContent(14, Text);
            builder.CloseElement();

            if (!string.IsNullOrEmpty(Shortcut))
            {
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "tooltip-shortcut");
                builder.AddContent(17, Shortcut);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
