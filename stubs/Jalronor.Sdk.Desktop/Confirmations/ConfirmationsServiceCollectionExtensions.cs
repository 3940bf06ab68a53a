// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Confirmations), not to be had: written from its callers.
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Confirmations;

public static class ConfirmationsServiceCollectionExtensions
{
    /// <summary>Adds the confirmations <paramref name="declare"/> declares, and the store of the ones not to be asked again.</summary>
    public static IServiceCollection AddDesktopConfirmations(this IServiceCollection services, Action<DesktopConfirmationsBuilder> declare)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(declare);
        var builder = new DesktopConfirmationsBuilder();
        declare(builder);
        services.AddSingleton(provider => new DesktopConfirmations(builder.Entries, provider.GetService<IAppDataFolder>()));
        return services;
    }
}
