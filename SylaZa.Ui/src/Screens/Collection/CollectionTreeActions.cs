using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Screens.Collection;

/// <summary>
/// The tree's actions — New, Collapse all and Collection settings — rendered
/// straight off the owner's state.
/// </summary>
public sealed partial class CollectionTreeActions : ComponentBase
{
    /// <summary>
    /// All three buttons call straight into this screen; the component keeps no state of its own.
    /// </summary>
    [Parameter, EditorRequired]
    public required CollectionScreen Owner { get; set; }

    /// <summary>
    /// Shares the collection screen's resources rather than having its own.
    /// </summary>
    [Inject]
    private IStringLocalizer<CollectionScreen> Text { get; set; } = default!;
}
