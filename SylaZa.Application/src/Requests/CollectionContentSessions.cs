/*
 * Wraps another ICollectionContentRepository with a per-collection in-memory cache. Each
 * collection id gets a session that holds the last read or saved content and a one-permit gate. A
 * read returns the cached value without waiting when one is present. Otherwise it takes the gate,
 * checks again, loads from the inner repository and caches the result. Saves and removals take the
 * same gate and clear the cache before calling the inner repository; a save then caches its own
 * copy. Whatever is handed out or kept is a fresh copy made with CopiedAs.
 */
using System.Collections.Concurrent;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Domain;

namespace SylaZa.Application.Requests;

/// <summary>
/// Keeps each collection's stored content in memory and hands out copies of it.
/// Saves and removals go through to the inner repository.
/// </summary>
public sealed class CollectionContentSessions : ICollectionContentRepository
{
    private readonly ICollectionContentRepository _inner;

    private readonly ConcurrentDictionary<SavedProjectId, Session> _sessions = new();

    public CollectionContentSessions(ICollectionContentRepository inner)
    {
        ArgumentNullException.ThrowIfNull(inner);

        _inner = inner;
    }

    public async Task<StoredContent?> ReadAsync(SavedProjectId collection, CancellationToken cancellationToken)
    {
        var session = SessionOf(collection);

        // This lock-free fast path relies on Kept being volatile, so content stored by another
        // thread is seen.
        if (session.Kept is { } kept)
        {
            return Copied(kept);
        }

        await session.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            // Checks again because another caller may have loaded the content while this one
            // waited, which avoids a second inner read.
            if (session.Kept is { } again)
            {
                return Copied(again);
            }

            var stored = await _inner.ReadAsync(collection, cancellationToken).ConfigureAwait(false);

            // A missing collection is not cached, so the next read asks the inner repository
            // again.
            if (stored is null)
            {
                return null;
            }

            // The kept copy and the returned copy are separate, so changes the caller makes cannot
            // reach the cache.
            session.Kept = Copied(stored);

            return Copied(stored);
        }
        finally
        {
            session.Gate.Release();
        }
    }

    public async Task SaveAsync(CollectionContent content, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(content);

        var session = SessionOf(content.Id);

        await session.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            // Holds the previous entry so its MovedAside value carries over into the newly kept
            // content.
            var before = session.Kept;

            // Cleared first so that, if the inner save throws, no stale content stays cached and
            // the next read reloads it.
            session.Kept = null;

            await _inner.SaveAsync(content, cancellationToken).ConfigureAwait(false);

            // Keep a copy, so a caller still holding the saved instance cannot change what is handed out.
            session.Kept = new StoredContent
            {
                Content = content.CopiedAs(content.Id),
                MovedAside = before?.MovedAside
            };
        }
        finally
        {
            session.Gate.Release();
        }
    }

    public async Task RemoveAsync(SavedProjectId collection, CancellationToken cancellationToken)
    {
        var session = SessionOf(collection);

        await session.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            // Cleared before removal, so a read that was waiting on the gate goes to the inner
            // repository afterwards.
            session.Kept = null;

            await _inner.RemoveAsync(collection, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            session.Gate.Release();
        }
    }

    /// <summary>
    /// ConcurrentDictionary may run the factory more than once under contention, but only one
    /// session is stored and returned for each id.
    /// </summary>
    private Session SessionOf(SavedProjectId collection)
        => _sessions.GetOrAdd(collection, _ => new Session());

    /// <summary>
    /// The with expression copies the record and swaps in a content copy that keeps the same id.
    /// </summary>
    private static StoredContent Copied(StoredContent kept)
        => kept with { Content = kept.Content.CopiedAs(kept.Content.Id) };

    private sealed class Session
    {
        private volatile StoredContent? _kept;

        public StoredContent? Kept
        {
            get => _kept;
            set => _kept = value;
        }

        /// <summary>
        /// The single permit lets only one load, save or removal run at a time per collection,
        /// while different collections proceed independently.
        /// </summary>
        public SemaphoreSlim Gate { get; } = new(1, 1);
    }
}
