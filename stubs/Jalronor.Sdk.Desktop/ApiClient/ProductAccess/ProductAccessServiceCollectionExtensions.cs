// Stand-in for the maker's SDK (Jalronor.Sdk.ApiClient.ProductAccess), not to be had: written from its callers.
using Jalronor.Sdk.Entitlements.Contracts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.ApiClient.ProductAccess;

public static class ProductAccessServiceCollectionExtensions
{
    /// <summary>The access to <paramref name="product"/> and the maker's site, with the stores and
    /// lookups each action adds: where the session is kept, whether use is non-commercial, which
    /// machine this is, and where the licence is kept.</summary>
    public static IServiceCollection AddProductAccess(this IServiceCollection services, IConfiguration configuration,
        string product, EntitlementNaming naming,
        Action<IServiceCollection> sessionStore, Action<IServiceCollection> nonCommercialUse,
        Action<IServiceCollection> machine, Action<IServiceCollection> licenseStore)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentException.ThrowIfNullOrWhiteSpace(product);
        ArgumentNullException.ThrowIfNull(naming);
        ArgumentNullException.ThrowIfNull(sessionStore);
        ArgumentNullException.ThrowIfNull(nonCommercialUse);
        ArgumentNullException.ThrowIfNull(machine);
        ArgumentNullException.ThrowIfNull(licenseStore);

        sessionStore(services);
        nonCommercialUse(services);
        machine(services);
        licenseStore(services);
        services.TryAddSingleton(new ProductAccessOptions(product, naming));
        services.TryAddSingleton<ProductAccess>();
        services.TryAddSingleton<JalronorSite>();
        return services;
    }
}
