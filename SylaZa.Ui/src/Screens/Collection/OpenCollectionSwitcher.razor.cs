using Jalronor.Sdk.Ui.Components.Shell;
using Microsoft.AspNetCore.Components;

namespace SylaZa.Ui.Screens.Collection;

/// <summary>
/// The switcher of the collection toolbar: a button that names the collection open here and opens
/// the list of the others - the popup <see cref="OnClose"/> makes, handed the way to close it. What
/// the list offers (choosing, creating from a search, closing the current one) is the popup's.
/// </summary>
public sealed partial class OpenCollectionSwitcher : ComponentBase
{
    private bool _open;

    /// <summary>What the switcher is, as its tooltip and accessible name.</summary>
    [Parameter] public string? Title { get; set; }

    /// <summary>The label of the popup's search field.</summary>
    [Parameter] public string? QueryLabel { get; set; }

    /// <summary>The collections to switch between; the button names the <see cref="Current"/> one.</summary>
    [Parameter] public IReadOnlyList<ProjectSwitcherEntry> Projects { get; set; } = [];

    /// <summary>The key of the collection open here.</summary>
    [Parameter] public string? Current { get; set; }

    /// <summary>The popup's line that closes the current collection.</summary>
    [Parameter] public string? CloseLabel { get; set; }

    /// <summary>What the popup says when a search finds nothing.</summary>
    [Parameter] public string? NotFoundText { get; set; }

    /// <summary>Whether the tree is being searched; the switcher is marked so.</summary>
    [Parameter] public bool Searching { get; set; }

    /// <summary>The popup's line that makes a new collection.</summary>
    [Parameter] public string? CreateLabel { get; set; }

    /// <summary>Makes a collection named after a search.</summary>
    [Parameter] public EventCallback<string> CreateFromSearch { get; set; }

    /// <summary>A collection chosen, by its key.</summary>
    [Parameter] public EventCallback<string> OnChoose { get; set; }

    /// <summary>Closes the collection open here.</summary>
    [Parameter] public EventCallback OnCloseCurrent { get; set; }

    /// <summary>Makes the popup the button opens, given what closes it.</summary>
    [Parameter] public Func<EventCallback, RenderFragment>? OnClose { get; set; }

    /// <summary>The button's id, which the popup opens beside.</summary>
    [Parameter] public string? Id { get; set; }

    private ProjectSwitcherEntry? CurrentEntry => Projects.FirstOrDefault(project => project.Key == Current);

    private void Toggle() => _open = !_open;

    private void Close() => _open = false;
}
