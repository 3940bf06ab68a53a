/*
 * Renders the shared product brand with the name from the app's resources, a fixed logo path and
 * the running version. The version is read once, asynchronously, during initialization and is null
 * in the first render. Disposing the component cancels that read.
 */
using Jalronor.Sdk.Desktop.Ui.Components.Brand;
using Jalronor.Sdk.Desktop.Ui.Components.Updates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Shell;

public sealed class RenromexProductBrand : ComponentBase, IDisposable
{
    [Inject]
    private VersionRunning Version { get; set; } = default!;

    [Inject]
    private IStringLocalizer<App> AppText { get; set; } = default!;

    /// <summary>
    /// Token source for the version read; Dispose cancels it first and then disposes it.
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
            // When Dispose cancels this read, the cancellation is caught and _version stays null;
            // other exceptions are not caught.
            _version = await Version.ReadAsync(_gone.Token);
        }
        catch (OperationCanceledException) when (_gone.IsCancellationRequested)
        {
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The parameter names must match the ProductBrand component's parameters, or rendering
        // fails at run time.
        builder.OpenComponent<ProductBrand>(0);
        builder.AddComponentParameter(1, "Name", ProductName);
        builder.AddComponentParameter(2, "Logo", "_content/SylaZa.Ui/brand/renromex.png");
        builder.AddComponentParameter(3, "Version", _version);
        builder.CloseComponent();
    }
}
