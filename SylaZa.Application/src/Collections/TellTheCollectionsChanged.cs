using SylaZa.Application.Transfer;
using SylaZa.Contracts.Collections;
using SylaZa.Contracts.Transfer;
using SylaZa.Domain.Collections;
using Jalronor.Sdk.Application.Pipeline;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Collections;
/// <summary>
/// Распоряжается отметить по завершении любой операции управления списком 
/// проектов, действие которой заметно наружному спутнику этого списка. 
/// </summary>
internal sealed class TellTheCollectionsChanged : IPipelineBehavior<AddSavedProject<CollectionDetails>,
    Unit>, IPipelineBehavior<RenameSavedProject<CollectionDetails>, ProjectOrganizeAnswer>, 
    IPipelineBehavior<RecolorSavedProject<CollectionDetails>, ProjectOrganizeAnswer>,
    IPipelineBehavior<RemoveSavedProject<CollectionDetails>, Unit>, 
    IPipelineBehavior<DuplicateCollection, NewCollectionAnswer>,
    IPipelineBehavior<ImportCollection, CollectionImportAnswer>
{
    private readonly SavedCollectionsChanges _changes;
    /// <summary>
    /// Создает распорядителя, переставляющего флажок 
    /// изменения по завершении какой-нибудь операции управления списком 
    /// проектов, действие которой заметно наружному спутнику этого списка. 
    /// </summary>
    /// <param name="changes">Изменители уведомлений о сменах списка коллекций.</param>
    /// <exception cref="ArgumentNullException">Часть параметров равна пустой 
    /// ссылке.</exception>
    public TellTheCollectionsChanged(SavedCollectionsChanges changes)
    {
        // One shared change source is used by all six request kinds, so every watcher hears about
        // any of them.
        ArgumentNullException.ThrowIfNull(changes);

        _changes = changes;
    }
    /// <summary>
    /// Выполняет операцию, предоставленную следующим звеном, с последующей установкой
    /// флажка изменения списка коллекций.  
    /// </summary>
    public Task<Unit> HandleAsync(AddSavedProject<CollectionDetails> request, 
        RequestHandlerDelegate<Unit> next, CancellationToken cancellationToken) =>
        TellingAsync(next);
    /// <summary>
    /// Выполняет операцию, предоставленную следующим звеном, с последующей установкой
    /// флажка изменения списка коллекций.  
    /// </summary>
    public Task<ProjectOrganizeAnswer> HandleAsync(RenameSavedProject<CollectionDetails> request, 
        RequestHandlerDelegate<ProjectOrganizeAnswer> next, CancellationToken cancellationToken) =>
        TellingAsync(next);
    /// <summary>
    /// Выполняет операцию, предоставленную следующим звеном, с последующей установкой
    /// флажка изменения списка коллекций.  
    /// </summary>
    public Task<ProjectOrganizeAnswer> HandleAsync(RecolorSavedProject<CollectionDetails> request, 
        RequestHandlerDelegate<ProjectOrganizeAnswer> next, CancellationToken cancellationToken) =>
        TellingAsync(next);
    /// <summary>
    /// Выполняет операцию, предоставленную следующим звеном, с последующей установкой
    /// флажка изменения списка коллекций.  
    /// </summary>
    public Task<Unit> HandleAsync(RemoveSavedProject<CollectionDetails> request, 
        RequestHandlerDelegate<Unit> next, CancellationToken cancellationToken) =>
        TellingAsync(next);
    /// <summary>
    /// Выполняет операцию, предоставленную следующим звеном, с последующей установкой
    /// флажка изменения списка коллекций.  
    /// </summary>
    public Task<NewCollectionAnswer> HandleAsync(DuplicateCollection request, 
        RequestHandlerDelegate<NewCollectionAnswer> next, CancellationToken cancellationToken) =>
        TellingAsync(next);
    /// <summary>
    /// Выполняет операцию, предоставленную следующим звеном, с последующей установкой
    /// флажка изменения списка коллекций.  
    /// </summary>
    public Task<CollectionImportAnswer> HandleAsync(ImportCollection request, 
        RequestHandlerDelegate<CollectionImportAnswer> next, CancellationToken cancellationToken) =>
        TellingAsync(next);
    /// <summary>
    /// Выполняет операцию, предоставленную следующим звеном, с последующей установкой
    /// флажка изменения списка коллекций.  
    /// </summary>
    private async Task<TResponse> TellingAsync<TResponse>(
        RequestHandlerDelegate<TResponse> next)
    {
        // Runs the wrapped operation first. If it throws, the exception passes straight through
        // and watchers are never told, so a failed add, rename or import sends no change.
        ArgumentNullException.ThrowIfNull(next);

        // Awaiting before signalling means a watcher that re-reads the list after the signal sees
        // the result of this operation, not the list as it was before.
        TResponse answer = await next()
            .ConfigureAwait(false);

        // Every wrapped operation raises the same plain change, including removal. The removed id
        // is sent separately by the removal event handler, so one remove can reach a watcher as
        // both an id and a fresh list.
        _changes.Change();

        return answer;
    }
}
