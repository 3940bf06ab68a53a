using SylaZa.Contracts.Collections;
using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Screens.Collection;

/// <summary>
/// The status bar's entry for the collections open in this window: a button naming the one open,
/// under the product and its version, that lists it in a popup with its requests counted.
/// </summary>
public sealed partial class OpenCollectionsPopup : ComponentBase
{
    /// <summary>A fresh id per instance, so the popup opens beside this button and no other.</summary>
    private readonly string _id = $"open-collections-{Guid.NewGuid():N}";
    private bool _open;

    /// <summary>The collection open here.</summary>
    [Parameter, EditorRequired] public required CollectionSummary Open { get; set; }

    /// <summary>The collection screen's words, which this entry shares.</summary>
    [Parameter, EditorRequired] public required IStringLocalizer Text { get; set; }

    /// <summary>The product's name.</summary>
    [Parameter] public string? ProductName { get; set; }

    /// <summary>The version running, once read.</summary>
    [Parameter] public string? Version { get; set; }

    private string ProductAndVersion => $"{ProductName} {Version}".Trim();

    /// <summary>The collection open here, checked, with its requests counted as the switcher counts them.</summary>
    private IReadOnlyList<PopupCell> Lines =>
    [
        new PopupLine
        {
            Key = CollectionScreen.KeyOf(Open.Id),
            Label = Open.Requests switch
            {
                0 => $"{Open.Name} ({Text["Collection_Switcher_Empty"]})",
                1 => $"{Open.Name} ({Text["Collection_Switcher_OneRequest"]})",
                var count => $"{Open.Name} ({Text["Collection_Switcher_Requests", count]})",
            },
            Checked = true,
        },
    ];

    private void Toggle() => _open = !_open;

    private void Close() => _open = false;
}
