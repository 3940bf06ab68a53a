// Stand-in for the maker's SDK (Jalronor.Sdk.Localization.DependencyInjection), not to be had: written from its callers.
using Jalronor.Sdk.Localization.Cultures;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Localization.DependencyInjection;

public static class LocalizationServiceCollectionExtensions
{
    /// <summary>
    /// The string localizers of Microsoft.Extensions.Localization (resource files, found under
    /// <c>LocalizationOptions.ResourcesPath</c>), and the culture selection over the configuration's
    /// <c>Localization:DefaultCulture</c> and <c>Localization:SupportedCultures</c>.
    /// </summary>
    public static IServiceCollection AddJalronorLocalization(this IServiceCollection services, IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);

        // The resource localizers log the lookups they miss, so a provider made for the texts alone
        // needs logging as well; AddLogging adds nothing a provider already has.
        services.AddLogging();
        services.AddLocalization();
        services.AddOptions<JalronorLocalizationOptions>().Bind(configuration.GetSection("Localization"));
        services.TryAddSingleton<ICultureSelection, CultureSelection>();
        return services;
    }
}
