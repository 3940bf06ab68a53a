// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Velopack.DependencyInjection), not to be had: written from its callers.
// It stands in for the update server too: there is never a newer version.
using Jalronor.Sdk.Desktop.Updates;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.Velopack.DependencyInjection;

public static class VelopackServiceCollectionExtensions
{
    /// <summary>Takes newer versions through the app's installer. No update server is to be had
    /// here, so the installer never finds a newer version than the one running.</summary>
    public static IServiceCollection UsingVelopack(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddSingleton<IDesktopUpdateSource, NoNewerVersion>();
        return services;
    }

    /// <summary>The update server's stand-in: nothing newer is ever on offer, so nothing is downloaded or applied.</summary>
    private sealed class NoNewerVersion : IDesktopUpdateSource
    {
        public Task<UpdateOffer?> NewerThanAsync(string current, CancellationToken cancellationToken) =>
            Task.FromResult<UpdateOffer?>(null);

        public Task DownloadAsync(UpdateOffer offer, IProgress<int> progress, CancellationToken cancellationToken) =>
            Task.CompletedTask;

        public Task<bool> ApplyAsync(UpdateOffer offer, CancellationToken cancellationToken) =>
            Task.FromResult(false);
    }
}
