using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Application.Dispatching;
using SylaZa.Ui.Components.Forms;
using SylaZa.Ui.Components.Overlays;
using SylaZa.Ui.Primitives.Actions;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Requests;

namespace SylaZa.Ui.Components.Trees;

/// <summary>
/// The framework's one dialog for renaming any tree item — a folder or a request — through the typed rules each owns
/// (<see cref="RenameFolder"/>/<see cref="RenameRequest"/>), wherever the tree it renames renders.
/// The caller passes the item through as one value (<see cref="Item"/>).
/// </summary>
/// <remarks>
/// <para>
/// Seeded with the item's own current name (<see cref="OnInitialized"/>) and selects the field on first render;
/// the accepted edit is a typed dispatch like every other in the application, not a surface state mutation.
/// </para>
/// <para>
/// Fail-safe against a concurrent delete: an already-open dialog whose own item was deleted elsewhere first
/// will not find itself at rename time — the dispatch's own answer (<see cref="RequestRefusal.NotFound"/>) closes
/// the dialog (<see cref="OnGone"/>) rather than offering a rename that can never succeed. Any other refusal keeps
/// the dialog open and returns focus to the field, so typing another name can fix it.
/// </para>
/// </remarks>
public sealed class RenameTreeItemDialog : ComponentBase
{
    /// <summary>The collection that holds <see cref="Item"/>.</summary>
    [Parameter, EditorRequired] public required Guid CollectionId { get; set; }

    /// <summary>The item being renamed — its kind (<see cref="TreeItemKind"/>) picks which typed rename action
    /// the confirm button dispatches.</summary>
    [Parameter, EditorRequired] public required TreeItem Item { get; set; }

    /// <summary>Raised with the item's own unchanged id once its rename succeeded.</summary>
    [Parameter] public EventCallback<Guid> OnRenamed { get; set; }

    /// <summary>Raised when the rename dispatch answered <see cref="RequestRefusal.NotFound"/> — the item is
    /// already gone (deleted elsewhere first), so the dialog closes rather than offering a name that can never
    /// save.</summary>
    [Parameter] public EventCallback OnGone { get; set; }

    /// <summary>Raised by the Cancel button and by the dialog's own cancel.</summary>
    [Parameter] public EventCallback OnCancel { get; set; }

    [Inject] private IDispatcher Dispatcher { get; set; } = null!;

    /// <summary>
    /// This component's own localized strings.
    /// </summary>
    [Inject] private IStringLocalizer<RenameTreeItemDialog> Text { get; set; } = null!;

    /// <summary>The name length cap for <see cref="Item"/>'s own kind — re-derived rather than stored, one
    /// source of truth per fact.</summary>
    private int Maximum => Item.Kind == TreeItemKind.Folder ? TreeItemLimits.FolderNameMaximumLength : TreeItemLimits.RequestNameMaximumLength;

    /// <summary>The typed name, seeded with <see cref="Item"/>'s own current name (<see cref="OnInitialized"/>);
    /// every edit arrives through <see cref="Write"/>.</summary>
    private string _written = string.Empty;

    private LabelledInput? _name;

    /// <summary>What the last dispatch refused — null until one does, and cleared again by the next edit.</summary>
    private RequestRefusal? _refused;

    private bool _renaming;

    /// <summary>
    /// Checks the text as typed, on every render; null means nothing local is wrong with it.
    /// </summary>
    private RequestRefusal? Typed
    {
        get
        {
            // Trimmed only for the check; the untrimmed text is what gets dispatched. Example: "
            // " counts as 0 and is NameRequired; 101 characters in a folder are NameTooLong, but fine for a
            // request.
            var trimmed = _written.Trim().Length;
            return trimmed == 0 ? RequestRefusal.NameRequired
                : trimmed > Maximum ? RequestRefusal.NameTooLong
                : null;
        }
    }

    /// <summary>Rename is offered while the typed text itself would qualify (<see cref="Typed"/> null) and no
    /// dispatch for it is already in flight.</summary>
    private bool CanRename => Typed is null && !_renaming;

    /// <summary>The message for what is wrong with the typed text, or else for what the last dispatch refused
    /// (<see cref="_refused"/>); <c>null</c> while there is nothing to say.</summary>
    private string? Refusal => (Typed ?? _refused) switch
    {
        RequestRefusal.NameRequired => Text["RenameTreeItem_NameRequired"],
        RequestRefusal.NameTooLong => Text["RenameTreeItem_NameTooLong", Maximum],
        _ => null,
    };

    /// <summary>
    /// Seeded once; later parameter updates to Item do not overwrite what the user has typed.
    /// </summary>
    protected override void OnInitialized() => _written = Item.Name;

    /// <summary>Selects the name field's text once on first render.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only on first render, so re-renders after each keystroke do not reselect the text under
        // the cursor.
        if (firstRender && _name is not null)
            await _name.SelectAsync().ConfigureAwait(false);
    }

    private void Write(string written)
    {
        _written = written;
        // Clearing here lets a server refusal vanish as soon as the user edits, so a stale message
        // never sits beside new text.
        _refused = null;
    }

    private async Task RenameAsync()
    {
        // Guards the Enter-key submit too, which bypasses the disabled Rename button; also stops a
        // second dispatch while one is in flight.
        if (!CanRename) return;
        _renaming = true;
        TreeChangeAnswer answer;
        try
        {
            answer = Item.Kind == TreeItemKind.Folder
                ? await Dispatcher.SendAsync<TreeChangeAnswer>(new RenameFolder(CollectionId, Item.Id, _written))
                : await Dispatcher.SendAsync<TreeChangeAnswer>(new RenameRequest(CollectionId, Item.Id, _written));
        }
        finally
        {
            // Reset in finally so a throwing dispatch does not leave the dialog stuck with Rename
            // disabled.
            _renaming = false;
        }
        // Read after the reset, so a NotFound or success hands control back with the component no
        // longer marked busy.
        switch (answer.Refusal)
        {
            case RequestRefusal.NotFound: // gone already — close rather than offer a name that can never save
                await OnGone.InvokeAsync();
                return;
            case null:
                await OnRenamed.InvokeAsync(Item.Id);
                return;
            default: // any other refusal — keep the dialog open and go back to the field
                _refused = answer.Refusal;
                // Called explicitly because the refusal is set after the awaited dispatch; the
                // field needs its error rendered before focus returns to it.
                StateHasChanged();
                // The reference is captured during render and may still be null if the field never
                // rendered.
                if (_name is not null)
                    await _name.FocusAsync();
                return;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", Item.Kind == TreeItemKind.Folder
            ? Text["RenameTreeItem_FolderTitle"].Value
            : Text["RenameTreeItem_RequestTitle"].Value);
        // Submit and the Rename button share RenameAsync, so both paths pass the same CanRename
        // guard.
        builder.AddComponentParameter(2, "OnSubmit", EventCallback.Factory.Create(this, RenameAsync));
        builder.AddComponentParameter(3, "OnCancel", EventCallback.Factory.Create(this, OnCancel));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<LabelledInput>(5);
            content.AddComponentParameter(6, "Label", Text["RenameTreeItem_Name"].Value);
            content.AddComponentParameter(7, "Value", _written);
            content.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, Write));
            // Invalid and Error both come from Refusal, so the field's red state and its message
            // always appear together.
            content.AddComponentParameter(9, "Invalid", Refusal is not null);
            content.AddComponentParameter(10, "Error", Refusal);
            content.AddComponentReferenceCapture(11, reference => _name = (LabelledInput)reference);
            content.CloseComponent();
        }));
        builder.AddAttribute(12, "Buttons", (RenderFragment)(buttons =>
        {
            buttons.OpenComponent<Button>(13);
            buttons.AddComponentParameter(14, "Label", Text["RenameTreeItem_Cancel"].Value);
            buttons.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create(this, OnCancel));
            buttons.CloseComponent();
            buttons.AddMarkupContent(16, "\n        ");
            buttons.OpenComponent<Button>(17);
            buttons.AddComponentParameter(18, "Label", Text["RenameTreeItem_Rename"].Value);
            buttons.AddComponentParameter(19, "Variant", ButtonVariant.Primary);
            buttons.AddComponentParameter(20, "Disabled", !CanRename);
            buttons.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create(this, RenameAsync));
            buttons.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
