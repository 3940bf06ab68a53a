// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Maui.Hosting), not to be had: written from its callers.
// Here the app's windows are tabs of a browser on this machine: the app is served over HTTP on a
// loopback address only (from --urls), with interactive server rendering.
using System.Net;
using System.Reflection;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Maui.Components;
using Jalronor.Sdk.Desktop.Windows;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Maui.Hosting;

namespace Jalronor.Sdk.Desktop.Maui.Hosting;

public static class DesktopAppHostingExtensions
{
    /// <summary>Shows <typeparamref name="TRoot"/> in the app's windows, as <paramref name="options"/> say.</summary>
    public static MauiAppBuilder UseDesktopApp<TRoot>(this MauiAppBuilder builder, DesktopWindowOptions options)
        where TRoot : IComponent
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(options);
        builder.Services.TryAddSingleton(new DesktopAppRoot(typeof(TRoot), options));
        // A window ends when its tab goes: a tab's connection that drops is not waited for (the default is minutes),
        // so the window and what it shows are let go within seconds.
        builder.Services.AddRazorComponents().AddInteractiveServerComponents(
            circuits => circuits.DisconnectedCircuitRetentionPeriod = TimeSpan.FromSeconds(3));
        // The app runs from its build output here, in any environment: its static web assets (the
        // framework's script, SylaZa.Ui's and the kit's files) are found where the build says they are.
        builder.Web.WebHost.UseStaticWebAssets();
        return builder;
    }

    /// <summary>While developing (the host's environment is Development), a window's failures are shown in full.</summary>
    public static MauiAppBuilder UseDesktopDevFlow(this MauiAppBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);
        if (builder.Web.Environment.IsDevelopment())
        {
            builder.Services.Configure<CircuitOptions>(options => options.DetailedErrors = true);
        }
        return builder;
    }

    /// <summary>The app's lifetime: when the host stops, the close guards are told the app quits.</summary>
    public static MauiAppBuilder UseDesktopLifetime(this MauiAppBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);
        builder.Services.TryAddSingleton<IDesktopLifetime, HostDesktopLifetime>();
        return builder;
    }

    /// <summary>Adds the settings embedded in <paramref name="assembly"/> (a resource named <c>appsettings.json</c>)
    /// to the configuration, under what the command line and the environment say.</summary>
    public static MauiAppBuilder ReadEmbeddedSettings(this MauiAppBuilder builder, Assembly assembly)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(assembly);
        string? name = assembly.GetManifestResourceNames()
            .FirstOrDefault(resource => resource.Equals("appsettings.json", StringComparison.OrdinalIgnoreCase)
                || resource.EndsWith(".appsettings.json", StringComparison.OrdinalIgnoreCase));
        if (name is null)
        {
            return builder;
        }

        using Stream stream = assembly.GetManifestResourceStream(name)!;
        var embedded = new ConfigurationBuilder().AddJsonStream(stream).Build();
        // Inserted first, so every source the host already reads (command line, environment) wins over it.
        builder.Configuration.Sources.Insert(0, new ChainedConfigurationSource { Configuration = embedded, ShouldDisposeConfiguration = true });
        return builder;
    }

    /// <summary>Builds the app: the root component's one page, the static web assets, on the loopback
    /// addresses the <c>urls</c> setting (<c>--urls</c>) names.</summary>
    public static MauiApp BuildDesktopApp(this MauiAppBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ThrowUnlessLoopback(builder.Configuration["urls"]);

        WebApplication web = builder.Web.Build();
        DesktopAppRoot root = web.Services.GetService<DesktopAppRoot>()
            ?? throw new InvalidOperationException("UseDesktopApp names the app's root component before the app is built.");

        // A stopping app takes no new request: a tab whose connection the stop ended would connect again at once,
        // and the host would wait for that connection until its shutdown timeout.
        web.Use((context, next) =>
        {
            if (!web.Lifetime.ApplicationStopping.IsCancellationRequested)
            {
                return next(context);
            }
            context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
            return Task.CompletedTask;
        });
        web.UseAntiforgery();
        web.MapStaticAssets();
        var pages = web.MapRazorComponents<DesktopDocument>().AddInteractiveServerRenderMode();
        if (root.Component.Assembly != typeof(DesktopDocument).Assembly)
        {
            // The root component's screens are the page's routes.
            pages.AddAdditionalAssemblies(root.Component.Assembly);
        }
        return new MauiApp(web);
    }

    /// <summary>The app reads and writes this machine's files and has no sign-in of its own, so it is
    /// served to this machine only.</summary>
    private static void ThrowUnlessLoopback(string? urls)
    {
        if (string.IsNullOrWhiteSpace(urls))
        {
            // Kestrel's default address is on localhost.
            return;
        }
        foreach (string url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? address)
                || !(address.IsLoopback || (IPAddress.TryParse(address.Host.Trim('[', ']'), out IPAddress? ip) && IPAddress.IsLoopback(ip))))
            {
                throw new InvalidOperationException($"The desktop app is served on a loopback address only, not on '{url}'.");
            }
        }
    }
}
