/*
 * Renders the shared settings menu with the product name from the app's resources, a fixed logo
 * path and the running version. The version is read once, asynchronously, while the component
 * initializes, and stays null until that read ends. Disposal cancels a read still in flight.
 */
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using Jalronor.Sdk.Desktop.Ui.Components.Updates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Shell;

public sealed class RenromexMenu : ComponentBase, IDisposable
{
    [Inject]
    private VersionRunning Version { get; set; } = default!;

    [Inject]
    private IStringLocalizer<App> AppText { get; set; } = default!;

    /// <summary>
    /// Cancelled and disposed together in Dispose; its token is passed to the version read.
    /// </summary>
    private readonly CancellationTokenSource _gone = new();

    private string? _version;

    private string ProductName => AppText["App_ProductName"];

    public void Dispose()
    {
        _gone.Cancel();
        _gone.Dispose();
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // Only a cancellation caused by Dispose is swallowed; any other failure propagates.
            _version = await Version.ReadAsync(_gone.Token);
        }
        catch (OperationCanceledException) when (_gone.IsCancellationRequested)
        {
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers 0 to 3 are fixed per call site, as the renderer's diffing expects.
        builder.OpenComponent<SettingsMenu>(0);
        builder.AddComponentParameter(1, "Product", ProductName);
        builder.AddComponentParameter(2, "Logo", "_content/SylaZa.Ui/brand/renromex.png");
        builder.AddComponentParameter(3, "Version", _version);
        builder.CloseComponent();
    }
}
