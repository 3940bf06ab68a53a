using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Composition.Time;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.DependencyInjection;
using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.Ui.DependencyInjection;
using Jalronor.Sdk.Desktop.Ui.Components.Documentation;
using Jalronor.Sdk.Desktop.Ui.Components.Help;
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using Jalronor.Sdk.Entitlements.Contracts;
using Microsoft.Extensions.Configuration;
using SylaZa.Application.DependencyInjection;
using SylaZa.Contracts.Entitlements;
using SylaZa.Ui.Screens.Welcome;
using SylaZa.Ui.Components.Documentation;
using SylaZa.Ui.Components.Environments;
using SylaZa.Ui.Components.Help;
using SylaZa.Ui.Components.Cookies;
using SylaZa.Ui.Components.History;
using SylaZa.Ui.Components.Requests;
using SylaZa.Ui.Components.Responses;
using SylaZa.Ui.Components.Runs;
using SylaZa.Ui.Components.Settings;
using SylaZa.Ui.Components.Feedback;
using SylaZa.Ui.Components.Transfer;
using SylaZa.Ui.Components.Trees;

namespace SylaZa.Ui.DependencyInjection;

/// <summary>
///     Adds the UI, for the desktop app, to a set of services.
/// </summary>
public static class ServiceCollectionExtensions
{
    private const string TheResources = "Resources";

    /// <summary>
    ///     Where the icons are, in the UI assembly.
    /// </summary>
    private const string TheIcons = "SylaZa.Ui.icons/";

    private const string Renromex = "renromex";

    /// <summary>
    ///     Adds the desktop app's UI - localization, icons, confirmations, help, documentation, file saving, settings
    ///     and the screens' handlers - to an existing set of services.
    /// </summary>
    /// <param name="services">The set to add them to.</param>
    /// <returns>The set, with them added to it.</returns>
    public static IServiceCollection AddRenromexUi(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        // Resource files are looked up under the Resources folder of each assembly, not its root.
        services.Configure<LocalizationOptions>(options => options.ResourcesPath = TheResources);
        // TryAdd keeps any TimeProvider registered before this call, so a host or test can supply
        // its own clock.
        services.TryAddSingleton<TimeProvider>(StorableTimeProvider.System);
        // Icons are read from embedded resources of this assembly whose names start with the given
        // prefix.
        services.AddUi(ui => ui.AddIcons(typeof(ServiceCollectionExtensions).Assembly, TheIcons));
        services.TryAddScoped<CollectionSession>();
        services.TryAddScoped<CollectionWindows>();
        services.AddWindowNotifications();
        services.AddDesktopHistoryTimes();

        // Confirmations are added only once, so calling this method twice does not register them
        // twice.
        if (!services.Any(service => service.ServiceType == typeof(DesktopConfirmations)))
        {
            services.AddDesktopConfirmations(confirmations =>
            {
                RunConfirmations.Register(confirmations);
                confirmations
                    .Skippable<SylaZa.Ui.Screens.Collection.CollectionScreen>(TreeConfirmations.Remove,
                        title: "Collection_AskBeforeRemovingItems", detail: null, hint: null)
                    .Skippable<SylaZa.Ui.Screens.Collection.CollectionScreen>(HistoryConfirmations.Clear,
                        title: "Collection_AskBeforeClearingHistory", detail: null, hint: null)
                    .Skippable<EnvironmentsDialog>(EnvironmentConfirmations.Remove,
                        title: "EnvironmentsDialog_AskBeforeRemoving", detail: null, hint: null)
                    .Skippable<EnvironmentsDialog>(EnvironmentConfirmations.ExportSecrets,
                        title: "EnvironmentsDialog_AskBeforeExportingSecrets", detail: null, hint: null);
            });
        }

        // Help topics count as present only when an instance registered as a HelpTopic has one of
        // this app's keys; topics from elsewhere don't stop these from being added.
        if (!services.Any(service => service.ImplementationInstance is HelpTopic topic
                                     && RenromexHelp.Keys.Contains(topic.Key)))
        {
            services.AddHelpTopics(RenromexHelp.Register);
        }

        // Documentation is skipped if any DocumentationTopics registration exists already,
        // whichever app added it.
        if (!services.Any(service => service.ServiceType == typeof(DocumentationTopics)))
        {
            services.AddDocumentation<RenromexDocumentation>(RenromexDocumentation.Register);
        }

        services.AddDesktopFileSaving();
        services.TryAddScoped<SettingsOpening>();
        services.AddDesktopVersionRunning();
        // Scoped, so each scope has its own clipboard, and a cut in one scope is never seen from
        // another.
        services.TryAddScoped<TreeClipboard>();
        // One instance for the whole app, shared across every scope.
        services.TryAddSingleton<ScheduledReportRequests>();
        services.TryAddScoped<ScheduledReportLinks>();
        services.TryAddTransient<DynamicVariableWording>();
        services.TryAddTransient<VariableMarks>();
        services.TryAddScoped<EditorReadings>();
        services.TryAddSingleton<RunTrees>();
        // Handlers use TryAdd, so a handler registered earlier for the same query or command type
        // wins over these.
        services.TryAddTransient<IQueryHandler<GetRunTree, RunTree>, GetRunTreeHandler>();
        services.TryAddTransient<IQueryHandler<LayOutRunRequests, RunRequestsLayout>, LayOutRunRequestsHandler>();
        services.TryAddTransient<ICommandHandler<ForgetRunShown>, ForgetRunShownHandler>();
        services.TryAddTransient<IQueryHandler<LayOutCollectionImport, CollectionImportLayout>,
            LayOutCollectionImportHandler>();
        services.TryAddTransient<IQueryHandler<LayOutSpecificationChanges, SpecificationChangesLayout>,
            LayOutSpecificationChangesHandler>();
        services.TryAddTransient<IQueryHandler<LayOutWelcome, WelcomeLayout>, LayOutWelcomeHandler>();
        services.TryAddScoped<HistoryNodes>();
        services.TryAddTransient<IQueryHandler<LayOutSendHistory, SendHistoryLayout>, LayOutSendHistoryHandler>();
        services.TryAddTransient<IQueryHandler<CheckEnvironments, EnvironmentsCheck>, CheckEnvironmentsHandler>();
        services.TryAddTransient<IQueryHandler<CompareEnvironments, bool>, CompareEnvironmentsHandler>();
        services.TryAddTransient<IQueryHandler<NameEnvironment, string>, NameEnvironmentHandler>();
        services.TryAddTransient<IQueryHandler<CheckEnvironmentVariables, IReadOnlyList<KeyValueCheck>>,
            CheckEnvironmentVariablesHandler>();
        services.TryAddTransient<IQueryHandler<LayOutCookies, CookiesLayout>, LayOutCookiesHandler>();
        services.TryAddTransient<IQueryHandler<CheckCookie, CookieCheck>, CheckCookieHandler>();
        services.TryAddTransient<IQueryHandler<ReadAuthorityRows, IReadOnlyList<CertificateAuthorityRow>>,
            ReadAuthorityRowsHandler>();
        services.TryAddTransient<IQueryHandler<ReviewSettings, SettingsReview>, ReviewSettingsHandler>();
        services.TryAddTransient<IQueryHandler<CheckCertificateHost, Said>, CheckCertificateHostHandler>();
        services.TryAddTransient<IQueryHandler<CheckClientCertificateFields, ClientCertificateFieldsCheck>,
            CheckClientCertificateFieldsHandler>();
        services.TryAddTransient<IQueryHandler<ShownTlsRefusals, IReadOnlyList<TlsRefusal>>,
            ShownTlsRefusalsHandler>();
        // Added last, after the services registered above.
        services.AddRenromexSettingsSections();

        return services;
    }

    /// <summary>
    ///     Adds access to the product's account and entitlements to an existing set of services – as the desktop app's
    ///     screens need.
    /// </summary>
    /// <param name="services">The set to add them to.</param>
    /// <param name="configuration">The configuration the product access is read from.</param>
    /// <param name="sessionStore">Adds the store the signed-in session is kept in.</param>
    /// <param name="nonCommercialUse">Adds what answers whether it's being used for something other than work.</param>
    /// <param name="machine">Adds what knows the device the app is running on.</param>
    /// <param name="licenseStore">Adds the store the licence is kept in.</param>
    /// <returns>The set, with them added to it.</returns>
    public static IServiceCollection AddRenromexAccount(this IServiceCollection services,
        IConfiguration configuration, Action<IServiceCollection> sessionStore,
        Action<IServiceCollection> nonCommercialUse, Action<IServiceCollection> machine,
        Action<IServiceCollection> licenseStore)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(sessionStore);
        ArgumentNullException.ThrowIfNull(nonCommercialUse);
        ArgumentNullException.ThrowIfNull(machine);
        ArgumentNullException.ThrowIfNull(licenseStore);

        // The product name and an entitlement naming built from RenromexFeature.Workbench are fixed here;
        // only the stores and device lookups are given by the caller.
        return services.AddProductAccess(configuration, Renromex, EntitlementNaming.Of(RenromexFeature.Workbench),
            sessionStore, nonCommercialUse, machine, licenseStore);
    }
}
