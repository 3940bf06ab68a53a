/*
 * Dialog host for a CollectionScreen: it registers itself with the owner when initialized and
 * deregisters when disposed, lets the owner request redraws, and hands each finished render to the
 * owner for tree focus.
 */
using SylaZa.Contracts;
using SylaZa.Contracts.Collections;
using SylaZa.Contracts.Cookies;
using SylaZa.Contracts.Environments;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Transfer;
using SylaZa.Ui.Components.Collections;
using SylaZa.Ui.Components.Cookies;
using SylaZa.Ui.Components.Environments;
using SylaZa.Ui.Components.History;
using SylaZa.Ui.Components.Runs;
using SylaZa.Ui.Components.Responses;
using SylaZa.Ui.Components.Trees;
using SylaZa.Ui.Components.Transfer;
using Jalronor.Sdk.Desktop.Ui.Components.Confirmations;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Trees;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System;
using System.Threading.Tasks;
using UnsavedChangesAction = Jalronor.Sdk.Desktop.Ui.Components.Confirmations.UnsavedChangesAction;

namespace SylaZa.Ui.Screens.Collection;

public sealed partial class CollectionDialogs : global::Microsoft.AspNetCore.Components.ComponentBase, IDisposable
{
    [Parameter, EditorRequired] public required CollectionScreen Owner { get; set; }
    [Inject] private IStringLocalizer<CollectionScreen> Text { get; set; } = null!;

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the renderer's dispatcher, so callers off that context
    /// can request a redraw.
    /// </summary>
    public Task RedrawAsync() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Pairs with the Entered call in OnInitialized.
    /// </summary>
    public void Dispose() => Owner.Left(this);

    protected override void OnInitialized() => Owner.Entered(this);

    /// <summary>
    /// Runs after every render, not only the first, so the owner's FocusTheTreeWhenAskedAsync gets
    /// a chance after each redraw.
    /// </summary>
    protected override Task OnAfterRenderAsync(bool firstRender) => Owner.FocusTheTreeWhenAskedAsync();
}
