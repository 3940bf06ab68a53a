namespace SylaZa.Application.Collections;
/// <summary>
/// A notice of changes to the saved <see cref="CollectionDetails"/>.
/// </summary>
/// <remarks>
/// <see cref="Changed"/> is raised when a saved collection has changed, and <see cref="Removed"/> when one
/// has been removed, carrying the identifier of that collection.
/// </remarks>
public sealed class SavedCollectionsChanges
{
    /// <summary>
    /// Occurs when a <see cref="CollectionDetails"/> has changed.
    /// </summary>
    public event Action? Changed;
   
    /// <summary>
    /// Occurs when a <see cref="CollectionDetails"/> has been removed.
    /// </summary>
    public event Action<Guid>? Removed;

    /// <summary>
    /// Notifies the application that it's time to update any changed <see cref="CollectionDetails"/>.
    /// </summary>
    public void Change() => Changed?.Invoke();

    /// <summary>
    /// Notifies the application that it's time to update any <see cref="CollectionDetails"/> that are no more.
    /// </summary>
    /// <param name="collection">The identifier of the collection that is no more.</param>
    public void Remove(Guid collection) => Removed?.Invoke(collection);
}
