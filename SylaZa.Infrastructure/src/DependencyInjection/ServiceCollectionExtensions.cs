using SylaZa.Application.Assertions;
using SylaZa.Application.Cookies;
using SylaZa.Application.Environments;
using SylaZa.Application.GraphQl;
using SylaZa.Application.CommandLine;
using SylaZa.Application.History;
using SylaZa.Application.Requests;
using SylaZa.Application.Responses;
using SylaZa.Application.Runs;
using SylaZa.Application.Schemas;
using SylaZa.Application.Scripts;
using SylaZa.Application.Sending;
using SylaZa.Application.Transfer;
using SylaZa.Contracts.Sessions;
using SylaZa.Domain.Collections;
using SylaZa.Domain.History;
using SylaZa.Infrastructure.CommandLine;
using SylaZa.Infrastructure.Collections;
using SylaZa.Infrastructure.Cookies;
using SylaZa.Infrastructure.Environments;
using SylaZa.Infrastructure.GraphQl;
using SylaZa.Infrastructure.Http;
using SylaZa.Infrastructure.History;
using SylaZa.Infrastructure.Json;
using SylaZa.Infrastructure.Responses;
using SylaZa.Infrastructure.Runs;
using SylaZa.Infrastructure.Scripts;
using SylaZa.Infrastructure.Sending;
using SylaZa.Infrastructure.Sessions;
using SylaZa.Infrastructure.Storage;
using SylaZa.Infrastructure.Transfer;
using SylaZa.Infrastructure.Xml;
using Jalronor.Sdk.Desktop.Aws.Credentials;
using Jalronor.Sdk.Desktop.History;
using Jalronor.Sdk.Desktop.OAuth.DependencyInjection;
using Jalronor.Sdk.Desktop.OAuth.Duende.DependencyInjection;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Composition.Time;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Storage;
using FakeDataBogus = SylaZa.Infrastructure.Sending.BogusFakeData;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace SylaZa.Infrastructure.DependencyInjection;

/// <summary>
/// Registers the services <c>SylaZa.Infrastructure</c> provides.
/// </summary>
/// <remarks>
/// This is where the class library's file system, network and app data implementations are wired in. The composition root calls it once at startup.
/// </remarks>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// The file name the saved collections are stored under.
    /// </summary>
    public const string CollectionsFileName = "collections.json";

    /// <summary>
    /// The product name the desktop OAuth implementation is configured with.
    /// </summary>
    private const string ProductName = "Renromex";

    /// <summary>
    /// Adds the class library's implementations of the Application layer's ports.
    /// </summary>
    /// <param name="services">The service collection to add to.</param>
    /// <returns>The service collection, for chaining.</returns>
    public static IServiceCollection AddRenromexInfrastructure(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // TryAdd lets a TimeProvider registered earlier, for example by a test host, take
        // precedence over the system clock.
        services.TryAddSingleton<TimeProvider>(StorableTimeProvider.System);

        services.AddDesktopPendingWrites();

        services.AddCollections();

        // The saved collections' contents: one instance, registered as itself and, wrapped in the content sessions and the scheduled environments, as the persistence port.
        services.TryAddSingleton<CollectionContentFile>();
        // Resolving CollectionContentFile directly gives the same instance as the repository
        // wraps, but without the session and scheduled-environment layers.
        // ScheduledEnvironmentContents is the outermost layer.
        services.TryAddSingleton<ICollectionContentRepository>(provider =>
            new ScheduledEnvironmentContents(new CollectionContentSessions(provider.GetRequiredService<CollectionContentFile>())));

        // The Global Variables.
        services.TryAddSingleton<IGlobalVariablesRepository, GlobalVariablesFile>();

        // Send's options: a single instance, offered through a fixed options source.
        services.TryAddSingleton<SendOptions>(new SendOptions());
        // FixedSendOptions wraps the SendOptions singleton, so it uses whichever instance was
        // registered first, including one a host registered before this call.
        services.TryAddSingleton<ISendOptionsSource>(provider => new FixedSendOptions(provider.GetRequiredService<SendOptions>()));

        // Send's handlers, shared across the app.
        services.TryAddSingleton<SendingHandlers>();

        // The desktop's TLS material and client certificates, registered before the sender.
        services.AddDesktopTlsMaterial();
        services.TryAddSingleton<ClientCertificates>();

        // The server authentication overrides, registered before the sender.
        services.TryAddSingleton<ServerAuthorities>();

        // Each resolution creates a new HttpSender. The singletons registered above stay shared
        // across them.
        services.TryAddTransient<IHttpSender, HttpSender>();

        // JSONPath, XPath, JSON Schema, scripts.
        services.TryAddSingleton<IJsonPathReader, JsonPathReader>();
        services.TryAddSingleton<IXPathReader, XPathReader>();
        services.TryAddSingleton<IJsonSchemaValidator, JsonSchemaValidator>();
        services.TryAddSingleton<IScriptEngine, JintScriptEngine>();

        // GraphQL.
        services.TryAddSingleton<IGraphQlReader, GraphQlReader>();
        services.TryAddSingleton<IGraphQlSchemaStore, GraphQlSchemaFiles>();

        // Cookies.
        services.TryAddSingleton<ICookieJarStore, CookieJarFile>();

        // Responses.
        services.TryAddSingleton<IResponseStore, ResponseFiles>();

        // The sends' history, only if a host has not registered its own store first.
        if (!services.Any(service => service.ServiceType == typeof(Jalronor.Sdk.Desktop.History.ExecutionHistory<SentRequest>)))
        {
            // This checks only for ExecutionHistory of SentRequest. If a host registered it
            // earlier, none of AddDesktopHistory's registrations are added. Registrations made
            // after this method are not seen.
            services.AddDesktopHistory<SentRequest>("sends", RenromexHistory.Options, SentRequestJson.TypeInfo);
        }

        // Transfer formats.
        // The environment file reader and writer.
        services.TryAddSingleton<IEnvironmentFileReader, PostmanEnvironmentReader>();
        services.TryAddSingleton<IEnvironmentFileWriter, PostmanEnvironmentWriter>();

        // The collection file writer.
        services.TryAddSingleton<ICollectionFileWriter, PostmanCollectionWriter>();

        // Saving a run's report.
        services.TryAddSingleton<IRunReportWriter, RunReportWriter>();

        // Configured runs.
        services.TryAddSingleton<IRunScheduleRepository, RunSchedulesFile>();

        // The reports of scheduled runs.
        services.TryAddSingleton<IScheduledRunReports, ScheduledRunReportFiles>();

        // A collection file reader per supported format.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ICollectionFileReader, HarReader>());
        // TryAddEnumerable skips only an identical service and implementation pair, so a repeated
        // call adds no duplicates. Every distinct reader still resolves through IEnumerable, in
        // registration order.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ICollectionFileReader, PostmanCollectionReader>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ICollectionFileReader, PostmanCollectionV1Reader>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ICollectionFileReader, InsomniaExportReader>());
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ICollectionFileReader, OpenApiCollectionReader>());

        // The path converter.
        services.TryAddSingleton<IRealPaths, SystemRealPaths>();

        // Desktop settings.
        services.TryAddSingleton<DesktopSettingsState>();

        // Fake data (Bogus).
        services.TryAddSingleton<IFakeData, FakeDataBogus>();

        // AWS credential resolution.
        services.TryAddSingleton<AwsCredentialResolver>(_ => new AwsCredentialResolver());
        services.TryAddSingleton<IAwsCredentials, AwsCredentials>();

        // The desktop OAuth 2.0 implementation.
        services.AddDesktopOAuth()
            .UsingDuende(options => options.ProductName = ProductName);

        // The editor sessions.
        services.AddDesktopEditorSessions<RenromexSession>(RenromexSessionJsonContext.Default.RenromexSession, RenromexSession.Fresh);

        // The OS command-line integration, replacing any earlier registration.
        services.Replace(ServiceDescriptor.Singleton<ICommandLineInstaller>(_ => CommandLineInstallers.OfThisMachine()));

        return services;
    }

    /// <summary>
    /// Wires the saved collections through the SDK's saved projects store, with the earlier single-file layout as its legacy reader, and wraps the store so its reads run in the background.
    /// </summary>
    /// <param name="services">The service collection to add to.</param>
    private static void AddCollections(this IServiceCollection services)
    {
        // The earlier single-file layout of the saved collections.
        var earlier = new EarlierCollectionsFile();

        // The earlier instance is captured here and by the factory below, so both see one shared
        // object.
        services.AddDesktopSavedProjects<CollectionDetails>(
            CollectionsFileName,
            "collection",
            StoredJsonContext.Default.CollectionDetails,
            earlier);

        // The store the SDK registration composed, replaced by a wrapper around it.
        var store = services.Last(registered => registered.ServiceType == typeof(ISavedProjectsStore<CollectionDetails>));
        // The wrapper builds the inner store by calling the SDK's own factory, so registration
        // fails at startup if the SDK registered the store by type or instance instead. Last picks
        // the descriptor just added, even if a host registered one earlier.
        var make = store.ImplementationFactory ?? throw new InvalidOperationException("The SDK composes the saved collections without a factory.");

        // Without this removal, resolving IEnumerable of the store would yield both the unwrapped
        // store and the wrapper.
        services.Remove(store);

        // This factory runs once, when the store is first resolved. The earlier contents must be
        // read in before make builds the inner store, because that store was given the same
        // earlier instance as its legacy reader.
        services.AddSingleton<ISavedProjectsStore<CollectionDetails>>(provider =>
        {
            // The earlier contents are read when the store is first built.
            earlier.ReadTheContentsIn(provider.GetRequiredService<IAppDataFolder>());

            // ImplementationFactory returns object, hence the cast.
            return new CollectionsReadInTheBackground(
                (ISavedProjectsStore<CollectionDetails>)make(provider));
        });
    }
}
