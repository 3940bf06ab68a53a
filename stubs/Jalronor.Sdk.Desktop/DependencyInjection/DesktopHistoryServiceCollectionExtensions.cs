// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.DependencyInjection), not to be had: written from its callers.
using System.Text.Json.Serialization.Metadata;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.History;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

public static class DesktopHistoryServiceCollectionExtensions
{
    /// <summary>A history of <typeparamref name="T"/> named <paramref name="name"/>, kept in files under the app data folder.</summary>
    public static IServiceCollection AddDesktopHistory<T>(this IServiceCollection services, string name, HistoryOptions<T> options, JsonTypeInfo<T> typeInfo)
    {
        ArgumentNullException.ThrowIfNull(typeInfo);
        return services.AddHistory(name, options, provider => provider.GetRequiredService<IAppDataFolder>(), typeInfo);
    }

    /// <summary>A history of <typeparamref name="T"/> named <paramref name="name"/>, kept in memory only.</summary>
    public static IServiceCollection AddInMemoryDesktopHistory<T>(this IServiceCollection services, string name, HistoryOptions<T> options) =>
        services.AddHistory(name, options, _ => null, null);

    private static IServiceCollection AddHistory<T>(
        this IServiceCollection services, string name, HistoryOptions<T> options, Func<IServiceProvider, IAppDataFolder?> folder, JsonTypeInfo<T>? typeInfo)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        ArgumentNullException.ThrowIfNull(options);

        services.TryAddSingleton(provider => new ExecutionHistory<T>(
            name,
            options,
            provider.GetService<TimeProvider>() ?? TimeProvider.System,
            folder(provider),
            typeInfo,
            provider.GetService<ILoggerFactory>()?.CreateLogger<ExecutionHistory<T>>()));
        services.TryAddKeyedSingleton<IExecutionHistory>(name, (provider, _) => provider.GetRequiredService<ExecutionHistory<T>>());

        services.TryAddTransient<ICommandHandler<RecordHistory<T>, HistoryRecording>, RecordHistoryHandler<T>>();
        services.TryAddTransient<IQueryHandler<GetHistory<T>, HistoryListing<T>>, GetHistoryHandler<T>>();
        services.TryAddTransient<IQueryHandler<GetHistoryEntry<T>, HistoryEntry<T>?>, GetHistoryEntryHandler<T>>();
        services.TryAddTransient<IQueryHandler<GetHistoryAttachment, byte[]?>, GetHistoryAttachmentHandler>();
        services.TryAddTransient<ICommandHandler<ForgetHistoryEntry>, ForgetHistoryEntryHandler>();
        services.TryAddTransient<ICommandHandler<ForgetHistoryScope>, ForgetHistoryScopeHandler>();
        services.TryAddTransient<ICommandHandler<ClearHistory>, ClearHistoryHandler>();
        services.TryAddTransient<ICommandHandler<DismissHistorySetAside>, DismissHistorySetAsideHandler>();
        return services;
    }
}
