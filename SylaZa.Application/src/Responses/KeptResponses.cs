using SylaZa.Domain.Requests;
using SylaZa.Domain.Sending;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Responses;

/// <summary>
/// Holds the responses a request was sent and answered, on the last send, and keeps them between runs, so the
/// response of a request is still there when the program is opened again.
/// </summary>
/// <remarks>
/// Keeping is not awaited, so that the send does not wait for the disk. Keeps run one after another, and reads and
/// deletions wait for the keeps that are pending.
/// </remarks>
internal sealed class KeptResponses
{
    /// <summary>
    /// The lock guards only the swap of the pending keep; the store is called outside it.
    /// </summary>
    private readonly IResponseStore _store;
    private readonly Lock _gate = new();
    private Task _pending = Task.CompletedTask;

    /// <param name="store">The store to keep in.</param>
    /// <exception cref="ArgumentNullException"><paramref name="store"/> is null.</exception>
    public KeptResponses(IResponseStore store)
    {
        ArgumentNullException.ThrowIfNull(store);
        _store = store;
    }

    /// <summary>Keeps a response, after the keep of the response that was kept before it.</summary>
    public void Keep(SavedProjectId collection, RequestId request, KeptResponse response, IIncomingBody body)
    {
        // The task before is captured under the lock, so each keep chains after exactly one
        // earlier keep and none are skipped.
        Task before;
        lock (_gate)
        {
            before = _pending;
            // Task.Run keeps the caller from running any of the keep synchronously; the task is
            // never awaited here.
            _pending = Task.Run(() => KeepAfterAsync(before, collection, request, response, body));
        }
    }

    /// <summary>Gets a body from the store to receive a response into.</summary>
    public Task<IIncomingBody> ReceiveBodyAsync(SavedProjectId collection, RequestId request, CancellationToken cancellationToken) =>
        _store.ReceiveBodyAsync(collection, request, cancellationToken);

    /// <summary>A kept response, once any write of it has been completed.</summary>
    public async Task<KeptResponse?> ReadAsync(SavedProjectId collection, RequestId request, CancellationToken cancellationToken)
    {
        // Waiting on the pending keep at the moment of the call means a keep started after this
        // read began may not be seen.
        await Pending.WaitAsync(cancellationToken).ConfigureAwait(false);
        return await _store.ReadAsync(collection, request, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>The body of a kept response, once any write of it has been completed.</summary>
    public async Task<Stream?> ReadBodyAsync(SavedProjectId collection, RequestId request, CancellationToken cancellationToken)
    {
        await Pending.WaitAsync(cancellationToken).ConfigureAwait(false);
        return await _store.ReadBodyAsync(collection, request, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Drops the response a request is answered with, once any write of it has been completed.</summary>
    public async Task ForgetAsync(SavedProjectId collection, RequestId request, CancellationToken cancellationToken)
    {
        // A forget that ran before a pending keep would let that keep bring the response back.
        await Pending.WaitAsync(cancellationToken).ConfigureAwait(false);
        await _store.ForgetAsync(collection, request, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Drops the responses that are answered with any of the requests.</summary>
    public async Task ForgetAsync(SavedProjectId collection, IReadOnlyCollection<RequestId> requests, CancellationToken cancellationToken)
    {
        await Pending.WaitAsync(cancellationToken).ConfigureAwait(false);
        await _store.ForgetAsync(collection, requests, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Drops all the responses of a collection, once any write of it has been completed.</summary>
    public async Task ForgetAsync(SavedProjectId collection, CancellationToken cancellationToken)
    {
        await Pending.WaitAsync(cancellationToken).ConfigureAwait(false);
        await _store.ForgetAsync(collection, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>The keep that is waiting to be completed.</summary>
    private Task Pending
    {
        get { lock (_gate) { return _pending; } }
    }

    /// <summary>Keeps a response, when the keep before it has been completed.</summary>
    private async Task KeepAfterAsync(Task before, SavedProjectId collection, RequestId request, KeptResponse response, IIncomingBody body)
    {
        // The body is disposed when the keep ends, whether it was kept, failed, or the keep before
        // it threw.
        await using var incoming = body.ConfigureAwait(false);
        // The keep before does not throw, since each keep handles its own failure, so the chain
        // is never left faulted for later keeps or waiters.
        await before.ConfigureAwait(false);
        try
        {
            // No token is passed, since nothing can cancel a keep that is not awaited.
            await _store.KeepAsync(collection, request, response, body, CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // The response is not kept; the send is answered all the same.
        }
    }
}
