// Stand-in for the maker's SDK (Jalronor.Sdk.Localization.DependencyInjection), not to be had: written from its callers.
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Localization.Cultures;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Localization.DependencyInjection;

public static class StoredCultureServiceCollectionExtensions
{
    /// <summary>Takes the culture kept on this machine (see <see cref="StoredCulture"/>) as the app's
    /// culture when the app starts. Needs <c>AddJalronorLocalization</c> and an app data folder.</summary>
    public static IServiceCollection AddJalronorStoredCulture(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IDesktopStartupWork, StoredCulture>());
        return services;
    }
}
