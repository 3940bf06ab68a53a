/*
 * Draws a menu over a clear fixed backdrop and handles the keyboard for it. After the first render
 * it imports a script module and asks it to place the captured menu element against the anchor;
 * `_placed` keeps that to one call per instance. The arrow keys move `_active` through the lines,
 * skipping disabled ones and wrapping at either end. Enter chooses the active line and Escape
 * raises `OnClose`. Choosing and closing only raise callbacks, and the caller decides whether the
 * popup goes away.
 */
using SylaZa.Ui.Primitives.Feedback;
using SylaZa.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace SylaZa.Ui.Components.Overlays;

/// <summary>
/// A menu of <see cref="PopupLine"/>s opened under the element named by <see cref="AnchorId"/>. A line is chosen
/// by click, or by the arrow keys and Enter; Escape or a click outside closes it. The caller keeps it open: it
/// draws the popup while open and drops it on <see cref="OnClose"/>.
/// </summary>
public sealed class Popup : ComponentBase
{
    const string TheScript = "./_content/SylaZa.Ui/Components/Overlays/Popup.razor.js";

    /// <summary>
    /// Filled by the element reference capture during rendering, so it is set by the time
    /// `OnAfterRenderAsync` passes it to the script.
    /// </summary>
    ElementReference _menu;
    /// <summary>
    /// An index into `Lines`, or -1 while no line is active.
    /// </summary>
    int _active = -1;
    bool _placed;

    [Parameter, EditorRequired] public required IReadOnlyList<PopupLine> Lines { get; set; }

    /// <summary>What the menu is called, for a screen reader.</summary>
    [Parameter, EditorRequired] public required string Label { get; set; }

    /// <summary>The id of the element the popup opens from.</summary>
    [Parameter] public string? AnchorId { get; set; }

    /// <summary>Whether it opens to the anchor's left: its right edge under the anchor's.</summary>
    [Parameter] public bool LeftToTheAnchor { get; set; }

    /// <summary>A CSS width; null: as wide as its lines.</summary>
    [Parameter] public string? Width { get; set; }

    /// <summary>What stands above the lines (a search field, an account's plan).</summary>
    [Parameter] public RenderFragment? Header { get; set; }

    [Parameter] public EventCallback<PopupLine> OnChoose { get; set; }

    [Parameter] public EventCallback OnClose { get; set; }

    [Inject] IJSRuntime Scripts { get; set; } = default!;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Later renders never place the menu again, so a change of `AnchorId` or `LeftToTheAnchor`
        // after the first render does not move it.
        if (_placed) return;
        _placed = true;
        // The module reference is disposed as soon as `place` returns.
        await using var script = await Scripts.InvokeAsync<IJSObjectReference>("import", TheScript);
        await script.InvokeVoidAsync("place", _menu, AnchorId, LeftToTheAnchor);
    }

    /// <summary>
    /// A disabled line raises nothing, whether it is clicked or reached with Enter.
    /// </summary>
    Task ChooseAsync(PopupLine line) => line.Disabled ? Task.CompletedTask : OnChoose.InvokeAsync(line);

    async Task KeyAsync(KeyboardEventArgs key)
    {
        switch (key.Key)
        {
            case "Escape":
                await OnClose.InvokeAsync();
                break;
            case "ArrowDown":
                _active = Next(+1);
                break;
            case "ArrowUp":
                _active = Next(-1);
                break;
            // Guards against -1, and against a `Lines` list that has shrunk since the line was
            // made active.
            case "Enter" when _active >= 0 && _active < Lines.Count:
                await ChooseAsync(Lines[_active]);
                break;
        }
    }

    int Next(int step)
    {
        // Tries each other line once, so an empty list or one whose lines are all disabled gives
        // -1. The loop never runs for an empty list, so there is no modulo by zero.
        for (int i = 1; i <= Lines.Count; i++)
        {
            // Adding twice the count keeps the sum non-negative. With four lines and `_active` 3,
            // stepping down gives (3+1+8)%4 = 0, the first line. With `_active` -1, stepping up
            // gives (-1+1+8)%4 = 0, and stepping up from there treats -1 as 0 to give (0-1+8)%4 =
            // 3, the last line.
            var at = ((_active < 0 && step < 0 ? 0 : _active) + step * i + Lines.Count * 2) % Lines.Count;
            if (!Lines[at].Disabled) return at;
        }
        return -1;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A clear layer over the page: a click outside the menu lands on it and closes.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "popup-backdrop");
        builder.AddAttribute(2, "style", "position:fixed;inset:0;z-index:1000");
        // The backdrop sits at z-index 1000 and the menu at 1001, so only clicks outside the menu
        // reach this handler.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync()));
        builder.CloseElement();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "popup");
        builder.AddAttribute(6, "role", "menu");
        builder.AddAttribute(7, "aria-label", Label);
        // The value -1 lets the menu hold focus, which it needs before its `onkeydown` handler can
        // receive keys.
        builder.AddAttribute(8, "tabindex", "-1");
        // With no `Width`, no width rule is written and the menu sizes to its content.
        builder.AddAttribute(9, "style", $"position:fixed;z-index:1001;background:Canvas;border:1px solid GrayText;{(Width is null ? null : $"width:{Width};")}");
        builder.AddAttribute(10, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyAsync));
        builder.AddElementReferenceCapture(11, menu => _menu = menu);
        builder.AddContent(12, Header);
        for (int index = 0; index < Lines.Count; index++)
        {
            var line = Lines[index];
            // Each line's region restarts the sequence numbers. `SetKey` matches lines by `Id`
            // across renders, and Blazor rejects two sibling lines with the same key.
            builder.OpenRegion(13);
            if (line.SeparatorBefore)
            {
                builder.OpenElement(0, "hr");
                builder.AddAttribute(1, "class", "popup-separator");
                builder.CloseElement();
            }
            builder.OpenElement(2, "div");
            builder.SetKey(line.Id);
            builder.AddAttribute(3, "class", index == _active ? "popup-line popup-line-active" : "popup-line");
            builder.AddAttribute(4, "role", line.Checked is null ? "menuitem" : "menuitemcheckbox");
            // A null value leaves the attribute out, so a plain menu item carries no
            // `aria-checked`.
            builder.AddAttribute(5, "aria-checked", line.Checked is { } on ? (on ? "true" : "false") : null);
            builder.AddAttribute(6, "aria-disabled", line.Disabled ? "true" : null);
            builder.AddAttribute(7, "data-id", line.Id);
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseAsync(line)));
            if (line.Checked is { } isChecked)
            {
                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "class", "popup-line-check");
                // The check span is still drawn, empty, when the line is unchecked.
                builder.AddContent(11, isChecked ? "✓" : "");
                builder.CloseElement();
            }
            if (line.Icon.Length > 0)
            {
                builder.OpenComponent<Icon>(12);
                builder.AddComponentParameter(13, nameof(Icon.Name), line.Icon);
                builder.CloseComponent();
            }
            if (line.ProjectInitials.Length > 0)
            {
                builder.OpenComponent<ProjectIcon>(14);
                builder.AddComponentParameter(15, nameof(ProjectIcon.Initials), line.ProjectInitials);
                builder.AddComponentParameter(16, nameof(ProjectIcon.Color), line.ProjectColor);
                builder.CloseComponent();
            }
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "popup-line-label");
            builder.AddContent(19, line.Label);
            builder.CloseElement();
            if (line.Hint.Length > 0)
            {
                builder.OpenElement(20, "span");
                builder.AddAttribute(21, "class", "popup-line-hint");
                builder.AddContent(22, line.Hint);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseRegion();
        }
        builder.CloseElement();
    }
}
