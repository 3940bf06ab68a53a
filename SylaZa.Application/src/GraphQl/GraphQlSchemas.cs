using System.Threading;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.GraphQl;

/// <summary>
/// The schemas already on the disk, for when the ones held this session are not enough.
/// </summary>
/// <param name="store">Where a kept schema is written to.</param>
internal sealed class GraphQlSchemas(IGraphQlSchemaStore store)
{
    /// <summary>
    /// How many schemas are kept read, most recently used first.
    /// </summary>
    public const int MostKept = 16;

    private readonly IGraphQlSchemaStore _store = store ?? throw new ArgumentNullException(nameof(store));
    private readonly KeptRead _read = new();

    /// <summary>
    /// The schema kept for a request, from the disk if it is not already held.
    /// </summary>
    /// <param name="collection">The collection the request lives in.</param>
    /// <param name="request">The request.</param>
    /// <param name="cancellationToken">Stops the wait.</param>
    /// <returns>
    /// The schema and when it was read; <see langword="null"/> when there is none to read.
    /// </returns>
    public async Task<KeptSchema?> OfAsync(
        SavedProjectId collection, RequestId request, CancellationToken cancellationToken
    )
    {
        // A hit returns even when the held value is null, so a request with no readable schema is
        // not read from disk again until it is released, kept or forgotten.
        if (_read.TryGetValue((collection, request), out var held))
        {
            return held;
        }
        var stored = await _store.ReadAsync(collection, request, cancellationToken).ConfigureAwait(false);
        // Text that is not JSON, or that gives no schema, reads as null rather than throwing.
        var read = stored is null ? null : Read(stored);
        // A null is held too, so a missing or unreadable schema costs one disk read, not one per
        // ask.
        _read[(collection, request)] = read;
        return read;
    }

    /// <summary>
    /// Drops the schema held read for a request; the one on disk stays.
    /// </summary>
    /// <param name="collection">The collection the request lives in.</param>
    /// <param name="request">The request.</param>
    public void Release(SavedProjectId collection, RequestId request) =>
        _read.TryRemove((collection, request), out _);

    /// <summary>
    /// Keeps a schema for a request, and holds it read as well.
    /// </summary>
    /// <param name="collection">The collection the request lives in.</param>
    /// <param name="request">The request.</param>
    /// <param name="stored">What to keep.</param>
    /// <param name="schema">The schema to hold read, which is <paramref name="stored"/> read back.</param>
    /// <param name="cancellationToken">Stops the wait.</param>
    public async Task KeepAsync(
        SavedProjectId collection,
        RequestId request,
        StoredGraphQlSchema stored,
        Domain.GraphQl.GraphQlSchema schema,
        CancellationToken cancellationToken
    )
    {
        // The disk write comes first; if it throws, what is held read stays as it was.
        await _store.WriteAsync(collection, request, stored, cancellationToken).ConfigureAwait(false);
        _read[(collection, request)] = new KeptSchema(stored.FetchedAt, schema);
    }

    /// <summary>
    /// Forgets a schema, on disk and read.
    /// </summary>
    /// <param name="collection">The collection the request lives in.</param>
    /// <param name="request">The request.</param>
    /// <param name="cancellationToken">Stops the wait.</param>
    public async Task ForgetAsync(
        SavedProjectId collection, RequestId request, CancellationToken cancellationToken
    )
    {
        // If removing from disk throws, the held schema stays and is still returned.
        await _store.RemoveAsync(collection, request, cancellationToken).ConfigureAwait(false);
        _read.TryRemove((collection, request), out _);
    }

    /// <summary>
    /// Copies a request's schema on disk to another request. A missing one copies nothing.
    /// </summary>
    /// <param name="fromCollection">The collection it is read from.</param>
    /// <param name="from">The request it is read for.</param>
    /// <param name="toCollection">The collection it is kept into.</param>
    /// <param name="to">The request it is kept for.</param>
    /// <param name="cancellationToken">Stops the wait.</param>
    public async Task CopyAsync(
        SavedProjectId fromCollection,
        RequestId from,
        SavedProjectId toCollection,
        RequestId to,
        CancellationToken cancellationToken
    )
    {
        var stored = await _store.ReadAsync(fromCollection, from, cancellationToken)
            .ConfigureAwait(false);
        if (stored is null)
        {
            return;
        }
        // The held entry is not filled from the copy, since only the stored text is at hand and
        // reading it waits until asked.
        await _store.WriteAsync(toCollection, to, stored, cancellationToken)
            .ConfigureAwait(false);
        // What the target held is stale now; it is read again from disk when asked for.
        _read.TryRemove((toCollection, to), out _);
    }

    /// <summary>
    /// Forgets every schema in a collection, on disk and read.
    /// </summary>
    /// <param name="collection">The collection.</param>
    /// <param name="cancellationToken">Stops the wait.</param>
    public async Task ForgetAllAsync(SavedProjectId collection, CancellationToken cancellationToken)
    {
        await _store.RemoveAllAsync(collection, cancellationToken).ConfigureAwait(false);
        // Keys is a copy taken under the lock, so removing while looping does not touch the list
        // being walked.
        foreach (var kept in _read.Keys.Where(key => key.Project == collection))
        {
            _read.TryRemove(kept, out _);
        }
    }

    private static KeptSchema? Read(StoredGraphQlSchema stored)
    {
        try
        {
            // Only JsonException is caught; anything FromIntrospection throws goes to the caller.
            using var document = System.Text.Json.JsonDocument.Parse(stored.Introspection);
            var schema = Domain.GraphQl.GraphQlSchema.FromIntrospection(document.RootElement);
            return schema is null ? null : new KeptSchema(stored.FetchedAt, schema);
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// The schemas read this session, most recently used first, with no more than
    /// <see cref="MostKept"/> of them in all.
    /// </summary>
    private sealed class KeptRead
    {
        /// <summary>
        /// Every read and write of the map and the list happens under this lock, as they must
        /// change together.
        /// </summary>
        private readonly Lock _gate = new();
        /// <summary>
        /// Each key maps to its own node in the recency list, so a hit moves to the front without
        /// searching the list.
        /// </summary>
        private readonly Dictionary<(SavedProjectId Project, RequestId Request), LinkedListNode<((SavedProjectId Project, RequestId Request) Key, KeptSchema? Schema)>>
            _byRequest = [];
        private readonly LinkedList<((SavedProjectId Project, RequestId Request) Key, KeptSchema? Schema)>
            _recent = new();

        public IReadOnlyList<(SavedProjectId Project, RequestId Request)> Keys
        {
            get
            {
                using (_gate.EnterScope())
                {
                    return [.. _byRequest.Keys];
                }
            }
        }

        public KeptSchema? this[(SavedProjectId Project, RequestId Request) key]
        {
            set
            {
                using (_gate.EnterScope())
                {
                    // Setting a key already held replaces its node, so the key is never in the
                    // list twice.
                    if (_byRequest.Remove(key, out var placed))
                    {
                        _recent.Remove(placed);
                    }
                    _byRequest[key] = _recent.AddFirst((key, value));
                    // With at most one node added per set, this drops at most one: the seventeenth
                    // key pushes out the least recently used.
                    while (_recent.Count > MostKept)
                    {
                        _byRequest.Remove(_recent.Last!.Value.Key);
                        _recent.RemoveLast();
                    }
                }
            }
        }

        public bool TryGetValue(
            (SavedProjectId Project, RequestId Request) key, out KeptSchema? schema
        )
        {
            using (_gate.EnterScope())
            {
                if (_byRequest.TryGetValue(key, out var placed))
                {
                    // A hit moves the node to the front, so reading counts as use and keeps the
                    // schema from being pushed out.
                    _recent.Remove(placed);
                    _recent.AddFirst(placed);
                    schema = placed.Value.Schema;
                    return true;
                }
            }
            // The out value is set outside the lock; on a miss it is always null.
            schema = null;
            return false;
        }

        public bool TryRemove((SavedProjectId Project, RequestId Request) key, out KeptSchema? schema)
        {
            using (_gate.EnterScope())
            {
                if (_byRequest.Remove(key, out var placed))
                {
                    _recent.Remove(placed);
                    schema = placed.Value.Schema;
                    return true;
                }
            }
            schema = null;
            return false;
        }
    }
}
