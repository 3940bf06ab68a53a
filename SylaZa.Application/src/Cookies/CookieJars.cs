using SylaZa.Domain.Cookies;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Cookies;

/// <summary>
/// The cookie jars open in this run — loaded on first use, received into as responses come in,
/// and written back to storage as they change.
/// </summary>
/// <remarks>
/// Which collection's jar a use reaches is the workspace's open collection's id, handed to every
/// read and write here.
/// </remarks>
public sealed class CookieJars : IDisposable
{
    private readonly ICookieJarStore _store;
    private readonly TimeProvider _clock;
    /// <summary>
    /// One gate covers every collection. Reads, receives, replacements, let-go and forget all run
    /// one at a time, so the dictionary and the store never see interleaved changes.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Open copies are keyed by collection and stay until LetGoAsync or ForgetAsync removes them.
    /// </summary>
    private readonly Dictionary<SavedProjectId, CookieJar> _open = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="CookieJars"/> class.
    /// </summary>
    /// <param name="store">Where the jars rest.</param>
    /// <param name="clock">The clock received cookies without an expiry last by.</param>
    public CookieJars(ICookieJarStore store, TimeProvider clock)
    {
        ArgumentNullException.ThrowIfNull(store);
        ArgumentNullException.ThrowIfNull(clock);

        _store = store;
        _clock = clock;
    }

    /// <summary>
    /// The collection's jar — read from storage on first use, the open copy after.
    /// </summary>
    /// <param name="collection">The collection whose jar it is.</param>
    /// <param name="cancellationToken">Cancels the read.</param>
    /// <returns>The collection's jar; empty when it holds none yet.</returns>
    public async Task<CookieJar> ReadAsync(
        SavedProjectId collection,
        CancellationToken cancellationToken)
    {
        // WaitAsync sits outside the try, so a cancelled wait throws without taking the gate, and
        // Release only runs once the gate is held.
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            return await OpenAsync(collection, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Receives what an answer set down into the collection's jar and keeps the result — nothing
    /// is written when the store is off, or when the answer carried nothing.
    /// </summary>
    /// <param name="collection">The collection whose jar it is.</param>
    /// <param name="received">What the answer set down, in the order it arrived; none at all never opens the jar.</param>
    /// <param name="cancellationToken">Cancels the work.</param>
    public async Task ReceiveAsync(
        SavedProjectId collection,
        IReadOnlyList<CookiesReceived> received,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(received);

        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var jar = await OpenAsync(collection, cancellationToken).ConfigureAwait(false);
            // The jar is still opened and cached when the answer carries nothing or the jar is
            // off. Only the write is skipped.
            if (jar.Enabled && received.Count > 0)
            {
                // The same clock reading stamps the received cookies. A later reading then decides
                // what is lasting at write time.
                await KeepAsync(collection, jar.Receive(received, _clock.GetUtcNow()), cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Replaces the collection's jar outright — the manager editing it by hand.
    /// </summary>
    /// <param name="collection">The collection whose jar it is.</param>
    /// <param name="jar">The replacement jar; the lasting part of it is what rests.</param>
    /// <param name="cancellationToken">Cancels the work.</param>
    public async Task ReplaceAsync(
        SavedProjectId collection,
        CookieJar jar,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(jar);

        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // The old jar is not read first; the given jar simply becomes the open copy and is
            // written.
            await KeepAsync(collection, jar, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Lets the open copy of the collection's jar go — a no-op when none was loaded.
    /// </summary>
    /// <param name="collection">The collection whose open copy would otherwise live on.</param>
    /// <param name="cancellationToken">Cancels the work.</param>
    public async Task LetGoAsync(SavedProjectId collection, CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            _open.Remove(collection);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Forgets the collection's jar entirely — the open copy and what rested — for one removed
    /// from the saved projects.
    /// </summary>
    /// <param name="collection">The collection to forget.</param>
    /// <param name="cancellationToken">Cancels the work.</param>
    public async Task ForgetAsync(SavedProjectId collection, CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            _open.Remove(collection);
            // The open copy is removed before the store is called. If the removal from storage
            // throws, the open copy is already gone.
            await _store.RemoveAsync(collection, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <inheritdoc/>
    public void Dispose() => _gate.Dispose();

    /// <summary>
    /// The open jar of the collection, loaded from storage on first use — the caller holds the gate.
    /// </summary>
    private async Task<CookieJar> OpenAsync(
        SavedProjectId collection,
        CancellationToken cancellationToken)
    {
        if (!_open.TryGetValue(collection, out var jar))
        {
            jar = await _store.ReadAsync(collection, cancellationToken).ConfigureAwait(false);
            // The copy is cached only after a successful read, so a failing read leaves nothing
            // cached and the next use reads again.
            _open[collection] = jar;
        }

        return jar;
    }

    /// <summary>
    /// Keeps the jar open and on storage — the caller holds the gate. Its lasting part only; given
    /// that, no-session cookies drop out at once.
    /// </summary>
    private async Task KeepAsync(
        SavedProjectId collection,
        CookieJar jar,
        CancellationToken cancellationToken)
    {
        // The open copy keeps the whole jar, and only the stored copy is trimmed to the lasting
        // part. Cookies dropped from storage therefore stay usable in this run until the copy is
        // let go or forgotten.
        _open[collection] = jar;
        await _store.WriteAsync(collection, jar.Lasting(_clock.GetUtcNow()), cancellationToken).ConfigureAwait(false);
    }
}
