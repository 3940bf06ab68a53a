// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Storage), not to be had: written from its callers.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.Storage;

public static class PendingWritesServiceCollectionExtensions
{
    /// <summary>The app's <see cref="IDesktopPendingWriters"/>: the writes made behind their callers are
    /// awaited when the container is disposed.</summary>
    public static IServiceCollection AddDesktopPendingWrites(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddSingleton<IDesktopPendingWriters, DesktopPendingWriters>();
        return services;
    }
}
