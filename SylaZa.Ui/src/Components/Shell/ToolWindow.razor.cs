using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Jalronor.Sdk.Ui.Components.Shell;

namespace SylaZa.Ui.Components.Shell;

/// <summary>
/// An attached pane: a strip at the edge of a shell - one of its tool windows, IDE
/// terminology - with its own header and content, staying visible next to whatever the
/// editor pane does.
/// <para />
/// A shell carries three slots: one down each side (<see cref="ToolWindowPlacement.Start" /> and
/// <see cref="ToolWindowPlacement.End" /> - logical edges, so both read right in either
/// direction) and one across the bottom (<see cref="ToolWindowPlacement.Bottom" />).
/// </summary>
public sealed class ToolWindow : ComponentBase
{
    /// <summary>
    /// The scoped-CSS attribute, added to every element this component builds so its scoped styles
    /// still match.
    /// </summary>
    private const string Scope = "b-fin5u87otd";

    /// <summary>The header's title text - also its <c>aria-labelledby</c> for the section itself.</summary>
    [Parameter, EditorRequired]
    public required string Title { get; set; }

    /// <summary>
    /// Optional fragment shown in the header (tabs, a filter, etc.); when set, the
    /// <see cref="Title" /> is visually hidden but still labels the section.
    /// </summary>
    [Parameter]
    public RenderFragment? Header { get; set; }

    /// <summary>
    /// Which slot the strip sits in; the bottom one is styled apart.
    /// </summary>
    [Parameter]
    public ToolWindowPlacement Placement { get; set; }

    /// <summary>Optional fixed width in pixels, applied to a <see cref="ToolWindowPlacement.Start" /> strip only.</summary>
    [Parameter]
    public int? Width { get; set; }

    /// <summary>
    /// Optional fragment pushed to the header's trailing end (its own buttons that
    /// belong to this one strip rather than to the rest of the app).
    /// </summary>
    [Parameter]
    public RenderFragment? Actions { get; set; }

    /// <summary>Everything inside the strip, below its header - an outline, a control rail, a log.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Unique per instance, so several tool windows on one page each label their own section.
    /// </summary>
    private readonly string _titleId = $"tool-window-{Guid.NewGuid():N}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        // A null appended to the string adds nothing, so a non-bottom strip gets the class
        // "tool-window " with a trailing space.
        builder.AddAttribute(1, "class",
            "tool-window " + (Placement == ToolWindowPlacement.Bottom ? "tool-window-bottom" : null));
        // A null value leaves the style attribute out entirely. Width is ignored for End and
        // Bottom strips.
        builder.AddAttribute(2, "style",
            Placement == ToolWindowPlacement.Start && Width is { } width ? $"width: {width}px" : null);
        builder.AddAttribute(3, "aria-labelledby", _titleId);
        builder.AddAttribute(4, Scope);

        builder.OpenElement(5, "header");
        builder.AddAttribute(6, "class", "tool-window-header");
        builder.AddAttribute(7, Scope);

        builder.OpenElement(8, "h2");
        // The title stays in the DOM and keeps its id even when hidden, because aria-labelledby
        // still points at it.
        builder.AddAttribute(9, "class",
            "tool-window-label " + (Header is null ? null : "tool-window-label-hidden"));
        builder.AddAttribute(10, "id", _titleId);
        builder.AddAttribute(11, Scope);
        builder.AddContent(12, Title);
        builder.CloseElement();

        if (Header is not null)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tool-window-tabs");
            builder.AddAttribute(15, Scope);
            builder.AddContent(16, Header);
            builder.CloseElement();
        }

        if (Actions is not null)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "tool-window-actions");
            builder.AddAttribute(19, Scope);
            builder.AddContent(20, Actions);
            builder.CloseElement();
        }

        builder.CloseElement();

        // Sequence 21 is skipped. Sequence numbers only need to stay fixed and increasing in
        // source order, so the gap is harmless.
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "tool-window-content");
        builder.AddAttribute(24, Scope);
        builder.AddContent(25, ChildContent);
        builder.CloseElement();

        builder.CloseElement();
    }
}
