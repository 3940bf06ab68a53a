/*
 * Streams changes in the saved collections list to one subscriber. The handler subscribes to the
 * shared SavedCollectionsChanges events and feeds each event into a private channel: null stands
 * for a general change and a Guid for a removed collection. It yields a full listing first. It
 * then yields either a removal notice or a fresh listing for each queued event. The event
 * subscriptions last only while the stream is being enumerated.
 */
using SylaZa.Contracts.Collections;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using System.Runtime.CompilerServices;
using System.Threading.Channels;

namespace SylaZa.Application.Collections;
/// <summary>
/// Распоряжается обработкой запросов наблюдения коллекций списка проектов на 
/// клиенте.  
/// </summary>
internal sealed class WatchSavedCollectionsHandler :
    IStreamQueryHandler<WatchSavedCollections, SavedCollectionsChanged>
{
    private readonly SavedCollectionsChanges _changes;
    private readonly IDispatcher _dispatcher;
    /// <summary>
    /// Создает обработчика запросов наблюдения коллекций, который извещает подписчиков
    /// потока об изменениях коллекций списка проектов на клиенте.  
    /// </summary>
    /// <param name="changes">Изменители уведомлений о смене списка коллекций.</param>
    /// <param name="dispatcher">Диспетчер исполнения.</param>
    /// <exception cref="ArgumentNullException">Часть параметров равна пустой 
    /// ссылке.</exception>
    public WatchSavedCollectionsHandler(SavedCollectionsChanges changes, 
        IDispatcher dispatcher)
    {
        ArgumentNullException.ThrowIfNull(changes);
        ArgumentNullException.ThrowIfNull(dispatcher);

        _changes = changes;
        _dispatcher = dispatcher;
    }
    /// <summary>
    /// Создает поток, извещающий подписчика об изменениях. 
    /// </summary>
    public async IAsyncEnumerable<SavedCollectionsChanged> Handle(WatchSavedCollections query, 
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // Unbounded, so TryWrite from an event handler never has to wait; SingleReader, because
        // only the loop below reads.
        Channel<Guid?> told = Channel.CreateUnbounded<Guid?>(
            new UnboundedChannelOptions
            {
                SingleReader = true
            });

        void TellIt()
        {
            // Null carries no id, so the reader treats it as a request to list all collections
            // again.
            told.Writer.TryWrite(null);
        }

        void TellThatARemoved(Guid collection)
        {
            told.Writer.TryWrite(collection);
        }

        // Subscribing before the first listing queues any change made while that listing runs, so
        // it is not lost.
        _changes.Changed += TellIt;
        _changes.Removed += TellThatARemoved;

        try
        {
            SavedCollectionsChanged first = new();

            first.Saved = await SavedCollectionsDispatching
                .ListCollectionsAsync(_dispatcher, cancellationToken)
                .ConfigureAwait(false);

            yield return first;

            await foreach (var collection in told.Reader
                .ReadAllAsync(cancellationToken).ConfigureAwait(false))
            {
                // A removal is passed on with only its id, without asking the dispatcher for a new
                // listing.
                if (collection is Guid removed)
                {
                    yield return new SavedCollectionsChanged()
                    {
                        Removed = removed
                    };

                    continue;
                }

                SavedCollectionsChanged changed = new();

                // Each queued null starts its own listing, so three quick changes produce three
                // listings.
                changed.Saved = await SavedCollectionsDispatching
                    .ListCollectionsAsync(_dispatcher, cancellationToken)
                    .ConfigureAwait(false);

                yield return changed;
            }
        }
        finally
        {
            // Runs when the consumer stops or the token is cancelled, so the shared changes object
            // stops writing to this channel.
            _changes.Changed -= TellIt;
            _changes.Removed -= TellThatARemoved;
        }
    }
}
