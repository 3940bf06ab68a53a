using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Collections;
/// <summary>
/// Ведает доведением до окон приложения сведения об удалении коллекции. 
/// </summary>
internal sealed class TellTheWindowsOfARemovedCollection : IDomainEventHandler<SavedProjectRemoved>
{
    private readonly SavedCollectionsChanges _changes;
    /// <summary>
    /// Создает обработчика сведения об удалении коллекции, извещающего об уходе 
    /// заинтересованные в этой вести окна на узле приложения рабочего стола.  
    /// </summary>
    /// <param name="changes">Изменитель уведомлений о сменах списка коллекций.</param>
    /// <exception cref="ArgumentNullException">Часть параметров равна пустой 
    /// ссылке.</exception>
    public TellTheWindowsOfARemovedCollection(SavedCollectionsChanges changes)
    {
        ArgumentNullException.ThrowIfNull(changes);

        _changes = changes;
    }
    /// <summary>
    /// Отвечает за ведение сведения об удалении коллекции до интересующихся окон.
    /// </summary>
    /// <remarks>Может создавать побочные эффекты, развивать события предметной 
    /// области и не возвращать значения.</remarks>
    public Task HandleAsync(SavedProjectRemoved domainEvent, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(domainEvent);

        // Passes only the raw Guid, so watchers learn which collection left without the list being
        // read again.
        _changes.Remove(domainEvent.Id.Value);

        // The work is synchronous: the change source is notified before this returns, and nothing
        // is awaited.
        return Task.CompletedTask;
    }
}
