using SylaZa.Application.Sending;
using SylaZa.Application.Settings;
using SylaZa.Domain.Sessions;
using SylaZa.Domain.Settings;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Settings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace SylaZa.Application.DependencyInjection;

/// <summary>
/// The app's settings sections with their defaults. Registered here rather than by
/// <see cref="SendOptions"/>' own settings — every section is an application concept, one
/// registration set keeps them together, and a second call is safe.
/// </summary>
public static class SettingsSectionsExtensions
{
    /// <summary>The general section's document key.</summary>
    public const string General = "general";

    /// <summary>The network section's document key.</summary>
    public const string Network = "network";

    /// <summary>The windows section's document key.</summary>
    public const string Windows = "windows";

    /// <summary>
    /// Registers the settings sections, and makes the network one the source of the sending
    /// limits in place of the fixed <see cref="SendOptions"/> default. Safe to call more than once.
    /// </summary>
    /// <param name="services">The service registrations being built.</param>
    /// <returns>The same registrations, for chaining.</returns>
    public static IServiceCollection AddRenromexSettingsSections(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // A second call finds the general section already registered and leaves everything as it is.
        if (services.Any(service => service.ServiceType == typeof(IDesktopSettingsSection<GeneralSettings>)))
        {
            // Only the general section is checked. Its presence means this method already ran, so
            // nothing is added or replaced again.
            return services;
        }

        // This makes sure a SendOptions exists even when AddRenromexApplication has not run; an
        // earlier one is kept.
        services.TryAddSingleton(new SendOptions());
        // Replace rather than TryAdd, so that FixedSendOptions is overridden when the application
        // layer registered it first.
        services.Replace(ServiceDescriptor.Singleton<ISendOptionsSource, NetworkSendOptions>());

        // These constants are the keys the sections are stored under. Changing one moves its
        // section to another key.
        services.AddDesktopSettingsSection(General, SettingsJsonContext.Default.GeneralSettings, GeneralSettings.Default);
        services.AddDesktopSettingsSection(Network, SettingsJsonContext.Default.NetworkSettings, NetworkSettings.Default);
        services.AddDesktopSettingsSection(Windows, SettingsJsonContext.Default.WindowPlaces, WindowPlaces.Default);

        return services;
    }
}
