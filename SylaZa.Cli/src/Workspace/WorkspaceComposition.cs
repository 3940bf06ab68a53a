using SylaZa.Application.Environments;
using SylaZa.Application.History;
using SylaZa.Application.Layout;
using SylaZa.Application.Requests;
using SylaZa.Application.Responses;
using SylaZa.Domain.Collections;
using SylaZa.Domain.History;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Layout;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace SylaZa.Cli.Workspace;

/// <summary>
/// Registers the in-memory workspace the command line works with.
/// </summary>
internal static class WorkspaceComposition
{
    /// <summary>
    /// Request contents, global variables and responses kept in memory where nothing else is registered, plus the
    /// history and the window layout in memory, because nothing here is kept at all.
    /// </summary>
    public static IServiceCollection AddWorkspaceInMemory(this IServiceCollection services)
    {
        // TryAdd keeps any store registered earlier, so these are used only where nothing else is.
        services.TryAddSingleton<ICollectionContentRepository, WorkspaceContents>();
        services.TryAddSingleton<IGlobalVariablesRepository, WorkspaceGlobals>();
        services.TryAddSingleton<IResponseStore, WorkspaceResponses>();
        services.AddInMemoryDesktopHistory<SentRequest>("sends", RenromexHistory.Options);
        services.AddInMemoryDesktopWindowLayout(RenromexWindowLayout.Declare);
        return services;
    }

    /// <summary>Replaces the store of saved collections with one kept in memory.</summary>
    public static IServiceCollection AddCollectionsInMemory(this IServiceCollection services)
    {
        // Replace removes the registration already there, unlike the TryAdd calls above, so
        // collections are kept in memory even when another store was registered first.
        return services.Replace(ServiceDescriptor.Singleton<ISavedProjectsStore<CollectionDetails>,
                                                            WorkspaceCollections>());
    }
}
