using System.Globalization;
using SylaZa.Contracts.Requests;
using SylaZa.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SylaZa.Ui.Components.Trees;

public sealed partial class TreeNode : ComponentBase
{
    /// <summary>How many folders the row is nested in, a top level request counts one.</summary>
    [Parameter] public int Level { get; set; } = 1;

    /// <summary>The folder or the request the row stands for.</summary>
    [Parameter, EditorRequired] public required TreeItem Item { get; set; }

    /// <summary>The identifier of the row, the one an activedescendant points at.</summary>
    [Parameter, EditorRequired] public required string Id { get; set; }

    /// <summary>Whether the folder is open, only a folder shows it at all.</summary>
    [Parameter] public bool Expanded { get; set; }

    /// <summary>Whether this row is the focused one of the tree it stands in.</summary>
    [Parameter] public bool Selected { get; set; }

    /// <summary>Raised when the row is pressed once, with its identifier.</summary>
    [Parameter] public EventCallback<Guid> OnSelect { get; set; }

    /// <summary>Raised when the chevron of a folder is pressed, with its identifier.</summary>
    [Parameter] public EventCallback<Guid> OnToggle { get; set; }

    /// <summary>Raised when a request is pressed twice, with its identifier.</summary>
    [Parameter] public EventCallback<Guid> OnOpen { get; set; }

    /// <summary>Raised with where a right click lands, to open the row menu there.</summary>
    [Parameter] public EventCallback<PopupPoint> OnMenu { get; set; }

    /// <summary>
    /// Any kind other than a folder is handled as a request, and Enter and a double press open it.
    /// </summary>
    private bool IsFolder => Item.Kind == TreeItemKind.Folder;

    // The top level indents nothing past its own padding, every level
    // past the first one carries the indentation of its own.
    private string Indent => Level > 1
        ? string.Create(CultureInfo.InvariantCulture, $"padding-left: calc(var(--space-tree-start) + var(--space-tree-level-first) + {Level - 2} * var(--space-tree-level));")
        : "padding-left: var(--space-tree-start);";

    /// <summary>
    /// The chevron of a request still takes the press. It stops propagation, so without this branch
    /// a press on it would not select the row.
    /// </summary>
    private Task ToggleAsync() => IsFolder ? OnToggle.InvokeAsync(Item.Id) : OnSelect.InvokeAsync(Item.Id);

    /// <summary>
    /// A double press on a folder opens or closes it rather than opening it, since only a request
    /// has something to open.
    /// </summary>
    private Task DoubleAsync() => IsFolder ? OnToggle.InvokeAsync(Item.Id) : OnOpen.InvokeAsync(Item.Id);

    // Where the right click lands, the part of the tree that takes the
    // pointer asks for the menu itself, it is the one with the
    // collection in reach.
    private Task MenuAsync(MouseEventArgs pressed) => OnMenu.InvokeAsync(new(pressed.ClientX, pressed.ClientY));

}
