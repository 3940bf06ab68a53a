// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.DependencyInjection), not to be had: written from its callers.
using Jalronor.Sdk.Desktop.Updates;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

public static class DesktopUpdatesServiceCollectionExtensions
{
    /// <summary>The look for a newer version and what windows show of it. Where versions come from
    /// (<see cref="IDesktopUpdateSource"/>) is added by the installer's own call, for example UsingVelopack.</summary>
    public static IServiceCollection AddDesktopUpdates(this IServiceCollection services, IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);
        services.TryAddSingleton<DesktopUpdateOffer>();
        services.TryAddSingleton<UpdateCheck>();
        return services;
    }
}
