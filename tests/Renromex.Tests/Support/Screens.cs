using System.Text.RegularExpressions;
using Bunit;

namespace Renromex.Tests.Support;

/// <summary>Renders the app's screens with bUnit over the services the app's own start composed: what bUnit
/// does not give itself (navigation, the JS runtime) comes from one window's services of <see cref="DesktopApp"/>.</summary>
internal static partial class Screens
{
    /// <summary>The app reads and redraws on its own; with the whole suite running, that takes longer than bUnit's
    /// one second, so every screen's waits allow ten.</summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void WaitLonger() => BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(10);

    public static BunitContext Of(DesktopApp app)
    {
        var context = new BunitContext();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Renderer.SetRendererInfo(new Microsoft.AspNetCore.Components.RendererInfo("Server", true));
        context.Services.AddFallbackServiceProvider(app.Services);
        return context;
    }

    /// <summary>The keys a screen shows as they are, for want of their string (not counting attributes such as
    /// <c>data-message</c>, which name keys on purpose).</summary>
    public static IReadOnlyList<string> KeysShownIn(IRenderedComponent<Microsoft.AspNetCore.Components.IComponent> rendered) =>
        [.. Key().Matches(rendered.Nodes.Select(node => node.TextContent).Aggregate(string.Empty, string.Concat)).Select(match => match.Value)];

    /// <summary>Finds an element and acts on it, again when the screen redrew between the finding and the acting
    /// (the app redraws on its own: a reading arrives, a tab opens).</summary>
    public static void Retry(Action act)
    {
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                act();
                return;
            }
            catch (Bunit.Rendering.UnknownEventHandlerIdException) when (attempt < 50)
            {
                Thread.Sleep(20);
            }
        }
    }

    /// <inheritdoc cref="Retry"/>
    public static async Task RetryAsync(Func<Task> act)
    {
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                await act();
                return;
            }
            catch (Bunit.Rendering.UnknownEventHandlerIdException) when (attempt < 50)
            {
                await Task.Delay(20);
            }
        }
    }

    [GeneratedRegex(@"\b[A-Z][A-Za-z]+_[A-Z][A-Za-z0-9_]+\b")]
    private static partial Regex Key();
}
