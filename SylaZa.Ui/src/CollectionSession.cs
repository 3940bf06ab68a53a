using SylaZa.Application.Collections;
using SylaZa.Contracts.Collections;
using Jalronor.Sdk.Application.Dispatching;

namespace SylaZa.Ui;

/// <summary>
/// What a collection window shows, above the shell it renders in.
/// </summary>
/// <remarks>
/// The shell reports here what it opens and closes, and reads back once where the window returns to
/// and whether it has started.
/// </remarks>
public sealed class CollectionSession
{
    private readonly IDispatcher _dispatcher;
    private bool _started;
    private CollectionReturn _return = new();

    public CollectionSession(IDispatcher dispatcher)
    {
        ArgumentNullException.ThrowIfNull(dispatcher);

        _dispatcher = dispatcher;
    }

    /// <summary>Raised when what the window shows changes, on whatever thread made the change.</summary>
    public event EventHandler? Changed;

    /// <summary>The collection shown, or <see langword="null"/> while none is.</summary>
    public CollectionSummary? Open { get; private set; }

    /// <summary>
    /// Shows a collection and says whether it was found - when it is not, the return marks it gone
    /// and nothing is shown.
    /// </summary>
    public async Task<bool> OpenAsync(Guid id, CancellationToken cancellationToken)
    {
        // Marked started before the read, so TakeStartup returns false after any open, even one
        // that fails or is still awaiting.
        _started = true;
        CollectionSummary? collection = (await SavedCollectionsDispatching.GetCollectionAsync(
            _dispatcher, id, cancellationToken)).Collection;

        if (collection is null)
        {
            // A missing collection clears what is shown and marks the return gone, with no
            // Selected, so the window does not show it again.
            _return = new CollectionReturn { Gone = true };
            Change(null);

            return false;
        }

        // A found collection resets the return, dropping any earlier gone or selected mark.
        _return = new CollectionReturn();
        Change(collection);

        return true;
    }

    /// <summary>Reloads the collection shown now, if it is still the one shown once it is read.</summary>
    public async Task RefreshAsync(CancellationToken cancellationToken)
    {
        CollectionSummary? open = Open;

        if (open is null)
        {
            return;
        }

        CollectionSummary? collection = (await SavedCollectionsDispatching.GetCollectionAsync(
            _dispatcher, open.Id, cancellationToken)).Collection;

        // Open may have changed during the await; the read is applied only if the same collection
        // is still shown, so a late reply cannot bring back a closed or replaced one.
        if (collection is not null && Open?.Id == collection.Id)
        {
            Change(collection);
        }
    }

    /// <summary>
    /// Stops showing the collection, remembering it as the one to return to.
    /// </summary>
    public void Close()
    {
        CollectionSummary? open = Open;

        if (open is null)
        {
            return;
        }

        // The closed collection becomes Selected, and Gone stays false.
        _return = new CollectionReturn { Selected = open.Id };
        Change(null);
    }

    /// <summary>Reads the start once - true only the first time, and only if nothing was opened before.</summary>
    public bool TakeStartup()
    {
        bool first = !_started;
        _started = true;

        return first;
    }

    /// <summary>Reads the return once, resetting it.</summary>
    public CollectionReturn TakeReturn()
    {
        CollectionReturn taken = _return;
        _return = new CollectionReturn();

        return taken;
    }

    /// <summary>Sets what is shown and raises <see cref="Changed"/> when it differs.</summary>
    private void Change(CollectionSummary? open)
    {
        // Setting the same value again raises nothing.
        if (open == Open)
        {
            return;
        }

        Open = open;
        // Open is set first, so handlers read the new value.
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
