// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Telemetry.DependencyInjection), not to be had: written from its callers.
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Telemetry.DependencyInjection;

public static class DesktopTelemetryServiceCollectionExtensions
{
    /// <summary>The usage of the product named <paramref name="product"/>, kept on this machine only (see <see cref="DesktopUsage"/>).</summary>
    public static IServiceCollection AddDesktopTelemetry(this IServiceCollection services, IConfiguration configuration, string product)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentException.ThrowIfNullOrWhiteSpace(product);
        services.TryAddSingleton(new DesktopUsageOptions(product));
        services.TryAddSingleton(provider => new DesktopUsage(
            provider.GetRequiredService<DesktopUsageOptions>(),
            provider.GetRequiredService<IAppDataFolder>(),
            provider.GetService<TimeProvider>(),
            provider.GetService<ILogger<DesktopUsage>>()));
        return services;
    }
}
