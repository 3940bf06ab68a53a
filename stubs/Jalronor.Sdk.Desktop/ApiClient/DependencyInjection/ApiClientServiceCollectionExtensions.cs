// Stand-in for the maker's SDK (Jalronor.Sdk.ApiClient.DependencyInjection), not to be had: written from its callers.
using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.ApiClient.DependencyInjection;

public static class ApiClientServiceCollectionExtensions
{
    /// <summary>Keeps the signed-in session in the machine's secret store under <paramref name="key"/>.</summary>
    public static IServiceCollection AddSecretApiSessionStore(this IServiceCollection services, string key)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        services.TryAddSingleton<IApiSessionStore>(provider => new SecretApiSessionStore(provider.GetRequiredService<ISecretStore>(), key));
        return services;
    }

    /// <summary>Reads whether use is non-commercial from a file under the app data folder.</summary>
    public static IServiceCollection AddFileNonCommercialUse(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddSingleton<FileNonCommercialUse>();
        return services;
    }

    /// <summary>Knows the machine by the id its operating system gives it.</summary>
    public static IServiceCollection AddHardwareMachineIdentity(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddSingleton<HardwareMachineIdentity>();
        return services;
    }

    /// <summary>Keeps the licence in a file under the app data folder.</summary>
    public static IServiceCollection AddFileLicenseStore(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddSingleton<FileLicenseStore>();
        return services;
    }
}
