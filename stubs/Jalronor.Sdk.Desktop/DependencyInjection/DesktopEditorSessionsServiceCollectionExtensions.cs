// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.DependencyInjection), not to be had: written from its callers.
using System.Text.Json.Serialization.Metadata;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Sessions;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

public static class DesktopEditorSessionsServiceCollectionExtensions
{
    /// <summary>The editors' sessions of <typeparamref name="T"/>, kept under the app data folder; an editor with none kept starts from <paramref name="fresh"/>.</summary>
    public static IServiceCollection AddDesktopEditorSessions<T>(this IServiceCollection services, JsonTypeInfo<T> typeInfo, T fresh)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(typeInfo);
        services.TryAddSingleton(new EditorSessionFresh<T>(fresh));
        services.TryAddSingleton<IEditorSessionStore<T>>(provider => new EditorSessionFile<T>(
            provider.GetRequiredService<IAppDataFolder>(),
            typeInfo,
            provider.GetService<TimeProvider>() ?? TimeProvider.System,
            provider.GetService<ILoggerFactory>()?.CreateLogger<EditorSessionFile<T>>(),
            provider.GetService<IDesktopPendingWriters>()));
        services.TryAddTransient<IQueryHandler<GetEditorSession<T>, T>, GetEditorSessionHandler<T>>();
        services.TryAddTransient<ICommandHandler<SaveEditorSession<T>>, SaveEditorSessionHandler<T>>();
        return services;
    }
}
