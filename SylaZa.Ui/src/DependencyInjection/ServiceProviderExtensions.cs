using Microsoft.Extensions.DependencyInjection;

namespace SylaZa.Ui.DependencyInjection;

/// <summary>
/// The framework's boot-time DI entry points — steps every SylaZa process is expected
/// to run once, after its own service graph is built.
/// </summary>
public static class ServiceProviderExtensions
{
    /// <summary>
    /// Hydrates <see cref="KeptWindowLayout"/> — the framework's own one owner of "this
    /// app last finished closed the way I left it" — resolved from <paramref name="services"/>,
    /// reading through a dispatcher taken from a short-lived scope that is disposed as soon
    /// as the read completes.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="services"/> is null.</exception>
    public static async Task UseRenromexWindowLayoutAsync(
        this IServiceProvider services, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(services);

        // The dispatcher is taken from this scope so its scoped dependencies are disposed once the
        // read ends, while the layout object itself comes from the root provider and outlives it.
        var scope = services.CreateAsyncScope();
        await using (scope.ConfigureAwait(false))
        {
            // Awaited inside the using block: disposing the scope before the read finishes would
            // hand ReadAsync a dispatcher whose services are already gone.
            await services.GetRequiredService<KeptWindowLayout>()
                .ReadAsync(scope.ServiceProvider.GetRequiredService<Jalronor.Sdk.Application.Dispatching.IDispatcher>(), cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
