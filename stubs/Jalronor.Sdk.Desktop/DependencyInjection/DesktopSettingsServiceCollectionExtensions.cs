// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.DependencyInjection), not to be had: written from its callers.
using System.Text.Json.Serialization.Metadata;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Settings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

public static class DesktopSettingsServiceCollectionExtensions
{
    /// <summary>The desktop settings document under the app data folder. Safe to call more than once.</summary>
    public static IServiceCollection AddDesktopSettings(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddSingleton<DesktopSettingsState>();
        services.TryAddSingleton<IDesktopSettingsStore>(provider => provider.GetRequiredService<DesktopSettingsState>());
        return services;
    }

    /// <summary>
    /// The settings section of <typeparamref name="T"/>, kept under <paramref name="name"/> and
    /// reading as <paramref name="fallback"/> when missing, with its state and its read and save.
    /// </summary>
    public static IServiceCollection AddDesktopSettingsSection<T>(this IServiceCollection services, string name, JsonTypeInfo<T> typeInfo, T fallback)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        ArgumentNullException.ThrowIfNull(typeInfo);
        services.AddDesktopSettings();
        services.TryAddSingleton<IDesktopSettingsSection<T>>(new DesktopSettingsSection<T>(name, typeInfo, fallback));
        services.TryAddSingleton(provider => new DesktopSettingsSectionState<T>(
            provider.GetRequiredService<IDesktopSettingsSection<T>>(), provider.GetRequiredService<DesktopSettingsState>()));
        services.TryAddTransient<IQueryHandler<GetDesktopSettingsSection<T>, T>, GetDesktopSettingsSectionHandler<T>>();
        services.TryAddTransient<ICommandHandler<SaveDesktopSettingsSection<T>>, SaveDesktopSettingsSectionHandler<T>>();
        return services;
    }
}
