// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.DependencyInjection), not to be had: written from its callers.
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Reopening;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

public static class DesktopReopeningServiceCollectionExtensions
{
    /// <summary>The reopening choice (<see cref="GetReopening"/>, <see cref="ChooseReopening"/>), kept in
    /// the desktop settings' <c>reopening</c> section.</summary>
    public static IServiceCollection AddDesktopReopening(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.AddDesktopSettings();
        services.TryAddTransient<IQueryHandler<GetReopening, ReopeningChoice>, GetReopeningHandler>();
        services.TryAddTransient<ICommandHandler<ChooseReopening>, ChooseReopeningHandler>();
        return services;
    }
}
