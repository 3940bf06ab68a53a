using Jalronor.Sdk.Desktop.Ui.Components.Projects;
using SylaZa.Contracts.Collections;
using SylaZa.Ui.Components.Overlays;
using SylaZa.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Collections;

/// <summary>
/// One collection in a <see cref="CollectionList"/>.
/// </summary>
public sealed class CollectionListItem : ComponentBase
{
    /// <summary>The collection shown.</summary>
    [Parameter, EditorRequired]
    public required CollectionSummary Collection { get; set; }

    /// <summary>The element's id in the document, by which the scroll finds it and the list names it as active.</summary>
    [Parameter, EditorRequired]
    public required string Id { get; set; }

    /// <summary>Whether this is the collection chosen.</summary>
    [Parameter]
    public bool Selected { get; set; }

    /// <summary>Called on a click, which chooses the collection.</summary>
    [Parameter]
    public EventCallback<Guid> OnSelect { get; set; }

    /// <summary>Called when the collection is asked to open, on a double click.</summary>
    [Parameter]
    public EventCallback<Guid> OnOpen { get; set; }

    /// <summary>Called on a press of the right button, where the press was, for the menu of this collection.</summary>
    [Parameter]
    public EventCallback<PopupPoint> OnMenu { get; set; }

    /// <summary>The page's texts.</summary>
    [Inject]
    private IStringLocalizer<CollectionListItem> Text { get; set; } = null!;

    /// <summary>How many requests the collection holds, in words.</summary>
    private string Requests => Collection.Requests switch
    {
        0 => Text["CollectionListItem_NoRequests"],
        1 => Text["CollectionListItem_OneRequest"],
        var count => Text["CollectionListItem_Requests", count],
    };

    /// <summary>Takes a press of the right button, as where the pointer was rather than where the row is.</summary>
    /// <param name="pressed">The press.</param>
    private Task MenuAsync(MouseEventArgs pressed) => OnMenu.InvokeAsync(new PopupPoint(pressed.ClientX, pressed.ClientY));

    /// <summary>The row, with the collection's icon, its name and how many requests it holds.</summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "id", Id);
        // Unselected rows end with a trailing space after the base class; the class list is
        // unchanged by it.
        builder.AddAttribute(2, "class", "collection-list-item " + (Selected ? "collection-list-item-selected" : null));
        builder.AddAttribute(3, "role", "option");
        // Written as "true" or "false" so unselected rows say so to a reader of the page rather
        // than leaving the attribute out.
        builder.AddAttribute(4, "aria-selected", Selected ? "true" : "false");
        builder.AddAttribute(5, "data-collection", Collection.Id);
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSelect.InvokeAsync(Collection.Id)));
        builder.AddAttribute(7, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpen.InvokeAsync(Collection.Id)));
        builder.AddAttribute(8, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, MenuAsync));
        // Prevented here too, so the browser's menu does not show over the row's own.
        builder.AddEventPreventDefaultAttribute(9, "oncontextmenu", true);
        // Stopped so the press does not go on to the list's handlers as well.
        builder.AddEventStopPropagationAttribute(10, "oncontextmenu", true);
        builder.OpenComponent<ProjectIcon>(11);
        builder.AddComponentParameter(12, "Initials", Collection.Initials);
        // Throws for a colour outside the collection colours, so an unknown value fails the render
        // rather than showing a wrong colour.
        builder.AddComponentParameter(13, "Color", IdentityColors.ToProjectColor(Collection.Color));
        builder.CloseComponent();
        builder.AddMarkupContent(14, "\n    ");
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "collection-list-item-text");
        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "collection-list-item-name");
        builder.AddContent(19, Collection.Name);
        builder.CloseElement();
        builder.AddMarkupContent(20, "\n        ");
        builder.OpenComponent<Hint>(21);
        builder.AddComponentParameter(22, "Text", Requests);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }
}
