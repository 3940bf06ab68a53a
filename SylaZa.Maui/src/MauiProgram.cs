using Jalronor.Sdk.ApiClient.DependencyInjection;
using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Desktop.Maui.DependencyInjection;
using Jalronor.Sdk.Desktop.Maui.Hosting;
using Jalronor.Sdk.Desktop.Telemetry;
using Jalronor.Sdk.Desktop.Telemetry.DependencyInjection;
using Jalronor.Sdk.Desktop.Updates;
using Jalronor.Sdk.Desktop.Velopack.DependencyInjection;
using Jalronor.Sdk.Desktop.Windows;
using Jalronor.Sdk.Localization.DependencyInjection;
using SylaZa.Application.DependencyInjection;
using SylaZa.Application.Layout;
using SylaZa.Application.Runs;
using SylaZa.Application.Sessions;
using SylaZa.Infrastructure.DependencyInjection;
using SylaZa.Ui;
using SylaZa.Ui.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Maui.Hosting;

namespace SylaZa.Maui;

public static class MauiProgram
{
    /// <summary>
    /// Order matters: set the NTLM switch, read embedded settings, register services, build, then
    /// start the scheduler, update checks and usage pings.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        // Opt into the managed NTLM/SPNEGO implementation. Must be set before any HttpClient
        // is created.
        AppContext.SetSwitch("System.Net.Security.UseManagedNtlm", true);

        var builder = MauiApp.CreateBuilder();

        // Stays null until the container is built, since the collections come from it. Until then
        // the bounds lambda returns null.
        OpenCollections? open = null;

        // The title takes the service provider, so the localizer is resolved only when the window
        // is created.
        builder.UseDesktopApp<App>(new DesktopWindowOptions
        {
            Title = services => services.GetRequiredService<IStringLocalizer<App>>()["App_ProductName"],

            // Resolved at window-open time, so it uses the collections resolved after the build.
            RememberBounds = window => open?.Recall(window),

            Logo = "_content/SylaZa.Ui/brand/renromex.png",
        })
            .UseDesktopDevFlow()
            .UseDesktopLifetime()
            .ReadEmbeddedSettings(typeof(MauiProgram).Assembly);

        // Embedded settings are read before the services that consume the configuration are added.
        builder.Services
            .AddDesktopMauiMachine()
            .AddJalronorLocalization(builder.Configuration)
            .AddDesktopSettings()
            .AddDesktopReopening()
            .AddJalronorStoredCulture()
            .AddRenromexApplication()
            .AddRenromexInfrastructure()
            .AddDesktopWindowLayout(RenromexWindowLayout.Declare)
            .AddRenromexUi()
            .AddRenromexAccount(builder.Configuration,
                            s => s.AddSecretApiSessionStore("sylaza.session"),
                            n => n.AddFileNonCommercialUse(),
                            m => m.AddHardwareMachineIdentity(),
                            l => l.AddFileLicenseStore())
            .AddDesktopTelemetry(builder.Configuration, "sylaza")
            .AddDesktopUpdates(builder.Configuration)
            .UsingVelopack();

        // Validate the container when it is built, so a service-lifetime mistake throws at
        // startup, not at first use in the field.
        builder.ConfigureContainer(new DefaultServiceProviderFactory(new ServiceProviderOptions { ValidateScopes = true, ValidateOnBuild = true }));

        var app = builder.BuildDesktopApp();

        // The bounds lambda reads this field, so it is set straight after the build and before the
        // app is returned.
        open = app.Services.GetRequiredService<OpenCollections>();

        // The schedule begins once the app is built.
        app.Services.GetRequiredService<RunScheduler>().Start();

        // These services come from the root provider. With ValidateScopes on, resolving a scoped
        // service here would throw, so they must stay singletons or transients.
        app.Services.GetRequiredService<DesktopUpdateOffer>().Start();

        app.Services.GetRequiredService<DesktopUsage>().Start();

        return app;
    }
}
