// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Maui), not to be had: written from its callers.
using Microsoft.AspNetCore.Components.Server.Circuits;

namespace Jalronor.Sdk.Desktop.Maui.Windows;

/// <summary>Ties a window to its tab's connection: connected while the tab is, closed when the tab's
/// connection ends, and the window the tab's work comes from.</summary>
internal sealed class WindowCircuitHandler(BrowserTabWindow window, BrowserTabWindows windows) : CircuitHandler
{
    public override Task OnConnectionUpAsync(Circuit circuit, CancellationToken cancellationToken)
    {
        window.Connected = true;
        return Task.CompletedTask;
    }

    public override Task OnConnectionDownAsync(Circuit circuit, CancellationToken cancellationToken)
    {
        window.Connected = false;
        return Task.CompletedTask;
    }

    public override Task OnCircuitClosedAsync(Circuit circuit, CancellationToken cancellationToken)
    {
        window.Connected = false;
        windows.Remove(window);
        return Task.CompletedTask;
    }

    public override Func<CircuitInboundActivityContext, Task> CreateInboundActivityHandler(Func<CircuitInboundActivityContext, Task> next) =>
        async context =>
        {
            BrowserTabWindows.WorkFrom(window);
            await next(context);
        };
}
