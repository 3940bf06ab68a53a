using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Trees;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace SylaZa.Ui.Screens.Collection;

/// <summary>
///     Filled in by <see cref="CollectionScreen" />: it fetches the folders, builds their rows, and
///     answers for what is clicked. This only shows them.
/// </summary>
public sealed partial class CollectionTreePanel : ComponentBase, IDisposable
{
    /// <summary>
    /// The screen is told of this panel on entry and exit, so it must be set before the first
    /// render and stay the same for the panel's life.
    /// </summary>
    [Parameter, EditorRequired]
    public required CollectionScreen Owner { get; set; }

    SearchField? _searchField;
    Tree? _tree;

    [Inject]
    private IStringLocalizer<CollectionScreen> Text { get; set; } = null!;

    // While the filter hides some rows, dragging is turned off: a drop could only land among the
    // rows that happen to be shown.
    private EventCallback<TreeMove> Moving =>
        Owner.Searching ? default : EventCallback.Factory.Create<TreeMove>(this, move => Owner.MoveAsync(move));

    /// <summary>Puts keyboard focus on the tree.</summary>
    public Task FocusTheTreeAsync() => _tree?.FocusAsync() ?? Task.CompletedTask;

    /// <summary>Points the Active ring at the first row, so the first arrow has somewhere to start.</summary>
    public Task SelectTheFirstRowAsync() => _tree?.SelectFirstAsync() ?? Task.CompletedTask;

    /// <summary>
    /// Pairs with Entered in OnInitialized, so the screen stops holding a panel that has gone.
    /// </summary>
    public void Dispose() => Owner.Left(this);

    protected override void OnInitialized() => Owner.Entered(this);

    /// <summary>
    /// Runs after every render, not just the first; the screen decides whether focus is wanted this
    /// time, and the tree may only exist once Rows are read.
    /// </summary>
    protected override Task OnAfterRenderAsync(bool firstRender) => Owner.FocusTheTreeWhenAskedAsync();

    /// <summary>
    /// Null while the search field is not drawn (empty or unread tree), so Find then does nothing.
    /// </summary>
    private Task FindAsync() => _searchField?.SelectAsync().AsTask() ?? Task.CompletedTask;
}
