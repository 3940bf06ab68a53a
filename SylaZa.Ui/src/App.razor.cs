using SylaZa.Ui.Components.Settings;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui;

/// <summary>
/// The frame - the shared desktop app with this product's name, brand, menu and settings.
/// </summary>
public partial class App
{
    [Inject]
    private IStringLocalizer<App> AppText { get; set; } = null!;

    /// <summary>The product's name, read through its own localizer so it is the assembly the resources live in.</summary>
    private string ProductName => AppText["App_ProductName"];

    /// <summary>
    /// The content of the Settings menu item, rendering the settings pages with the frame's close behind them.
    /// </summary>
    private RenderFragment<EventCallback> Settings => close => builder =>
    {
        // Sequence numbers 0 and 1 stay fixed per position so rendering can match them across
        // renders; the close callback reaches SettingsPages as OnClose.
        builder.OpenComponent<SettingsPages>(0);
        builder.AddComponentParameter(1, nameof(SettingsPages.OnClose), close);
        builder.CloseComponent();
    };
}
