// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.DependencyInjection), not to be had: written from its callers.
using Jalronor.Sdk.Desktop.Connections.Tls;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

public static class DesktopTlsMaterialServiceCollectionExtensions
{
    /// <summary>The reader of certificate authorities and client identities. Safe to call more than once.</summary>
    public static IServiceCollection AddDesktopTlsMaterial(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddSingleton<TlsMaterial>();
        return services;
    }
}
