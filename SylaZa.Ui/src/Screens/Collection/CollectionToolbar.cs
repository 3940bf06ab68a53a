using SylaZa.Ui.Components.Environments;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Screens.Collection;

/// <summary>
/// The two choosers of the collection toolbar: which collection this tab shows
/// (a <see cref="ProjectSwitcher"/>) and which environment runs (the generic
/// <see cref="HeaderChoice"/>, fed the environment choices). When the tab shows
/// no collection it renders nothing.
/// </summary>
public sealed partial class CollectionToolbar : ComponentBase
{
    /// <summary>
    /// Required from the parent; every chooser reads its state from this screen and hands its
    /// commands back to it.
    /// </summary>
    [Parameter, EditorRequired]
    public required CollectionScreen Owner { get; set; }

    /// <summary>
    /// Text comes from the collection screen's resources, so the keys match those the screen itself
    /// uses.
    /// </summary>
    [Inject]
    private IStringLocalizer<CollectionScreen> Text { get; set; } = default!;

    /// The window-opening command the switcher offers per project — present only
    /// when the owner opens other windows.
    private EventCallback<string> OpenInANewWindow => Owner.OpensOtherWindows
        ? EventCallback.Factory.Create<string>(this, key => Owner.OpenInANewWindowAsync(key))
        : default;
}
