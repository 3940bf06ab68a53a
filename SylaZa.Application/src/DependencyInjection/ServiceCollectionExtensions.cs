using SylaZa.Application.Cookies;
using SylaZa.Application.Environments;
using SylaZa.Application.Runs;
using SylaZa.Application.Requests;
using SylaZa.Application.Responses;
using SylaZa.Application.Sessions;
using SylaZa.Application.GraphQl;
using SylaZa.Application.Schemas;
using SylaZa.Application.Sending;
using SylaZa.Application.Collections;
using SylaZa.Application.History;
using SylaZa.Application.Scripts;
using SylaZa.Application.Settings;
using Jalronor.Sdk.Application.DependencyInjection;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Composition.Time;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Lifetime;
using SylaZa.Application.CommandLine;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging.Abstractions;

namespace SylaZa.Application.DependencyInjection;

/// <summary>
/// Registers the Application layer into an <see cref="IServiceCollection"/>.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Adds the Application layer: the use-case handlers discovered from the Application assembly
    /// (plus the dispatcher that routes to them) and the sending-limits option with its one
    /// registered source. Safe to call more than once — registrations that are already there are
    /// kept.
    /// </summary>
    /// <param name="services">The service registrations being built.</param>
    /// <returns>The same registrations, for chaining.</returns>
    public static IServiceCollection AddRenromexApplication(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.AddApplication(RenromexApplication.Assembly);
        // Every TryAdd below keeps a registration that is already there. A host can therefore
        // register its own service first, and a second call adds nothing.
        services.TryAddScoped<IDispatcher, Dispatcher>();

        // FixedSendOptions reads this same registered SendOptions instance.
        // AddRenromexSettingsSections swaps the source for NetworkSendOptions through Replace. That
        // works whichever of the two runs first, because a later TryAdd here leaves the
        // replacement alone.
        services.TryAddSingleton(new SendOptions());
        services.TryAddSingleton<ISendOptionsSource>(provider =>
            new FixedSendOptions(provider.GetRequiredService<SendOptions>()));

        // This one clock is shared by CookieJars, RunScheduler and the other consumers.
        services.TryAddSingleton<TimeProvider>(StorableTimeProvider.System);
        services.TryAddSingleton(Random.Shared);

        services.TryAddSingleton<GraphQlSchemas>();
        services.TryAddSingleton<BodySchemas>();
        services.TryAddSingleton<RequestTokenSlots>();
        // CookieJars is a singleton so that one gate and one set of open jars serve the whole app.
        // Scoped instances would each hold their own copies.
        services.TryAddSingleton<CookieJars>();
        services.TryAddScoped<OutgoingAssembly>();
        services.TryAddScoped<ScriptRunner>();
        services.TryAddScoped<IterationDataReader>();
        services.TryAddSingleton<KeptResponses>();
        services.TryAddSingleton<ResponseBodies>();

        services.TryAddSingleton<ProxyPassword>();
        services.TryAddSingleton<SavedCollectionsChanges>();

        services.TryAddSingleton<OpenCollections>();
        // TryAddEnumerable adds this startup work once, even across repeated calls, next to any
        // other registered startup work.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IDesktopStartupWork, OpenCollectionsReadAtStartup>());

        services.TryAddSingleton<RunRecords>();
        services.TryAddSingleton(provider => new RunScheduler(
            provider.GetRequiredService<IServiceScopeFactory>(),
            provider.GetRequiredService<IRunScheduleRepository>(),
            provider.GetRequiredService<IScheduledRunReports>(),
            provider.GetRequiredService<TimeProvider>(),
            provider.GetService<Microsoft.Extensions.Logging.ILogger<RunScheduler>>() ?? NullLogger<RunScheduler>.Instance));

        services.AddDesktopTlsMaterial();
        services.TryAddSingleton<ICommandLineInstaller, UnavailableCommandLine>();

        return services;
    }
}
