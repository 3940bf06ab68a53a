/*
 * Keeps responses in memory, each stored with its body as a byte array and keyed by collection and
 * request. A response arrives in one of two ways. It can come whole, or in two steps:
 * ReceiveBodyAsync hands out an empty buffer to fill, and the KeepAsync that takes a body stores
 * the filled buffer. The ForgetAsync overloads drop one request, several, or a whole collection.
 */
using System.Collections.Concurrent;
using System.Linq;
using SylaZa.Application.Responses;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Sending;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Cli.Workspace;

/// <summary>
/// Keeps the responses of every request of every collection in memory, each with a copy of its body.
/// </summary>
/// <remarks>A request with nothing kept reads as no response and no body.</remarks>
internal sealed class WorkspaceResponses : IResponseStore
{
    private readonly ConcurrentDictionary<(SavedProjectId Collection, RequestId Request),
                                           (KeptResponse Response, byte[] Body)> _kept = new();

    public Task KeepAsync(SavedProjectId collection, RequestId request, KeptResponse response, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(response);
        // Keeping again under the same collection and request replaces the earlier response and
        // body.
        _kept[(collection, request)] = (response, response.Body.ToArray());
        return Task.CompletedTask;
    }

    /// <summary>
    /// Each call gets a fresh, empty buffer. Nothing is stored until it is passed to KeepAsync, so
    /// a buffer never kept is dropped.
    /// </summary>
    public Task<IIncomingBody> ReceiveBodyAsync(SavedProjectId collection,
                                                RequestId request,
                                                CancellationToken cancellationToken)
        => Task.FromResult<IIncomingBody>(new BodyInMemory());

    public Task KeepAsync(SavedProjectId collection,
                          RequestId request,
                          KeptResponse response,
                          IIncomingBody body,
                          CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(response);
        ArgumentNullException.ThrowIfNull(body);
        // The body must be a buffer from ReceiveBodyAsync; any other IIncomingBody makes the cast
        // throw. MemoryStream.ToArray copies every written byte, whatever the stream's position.
        _kept[(collection, request)] = (response, ((BodyInMemory)body).Bytes.ToArray());
        return Task.CompletedTask;
    }

    public Task<KeptResponse?> ReadAsync(SavedProjectId collection, RequestId request, CancellationToken cancellationToken)
        => Task.FromResult(_kept.TryGetValue((collection, request), out (KeptResponse response, byte[] body) kept)
                               ? kept.response
                               : null);

    /// <summary>
    /// Each call gets its own read-only stream over the stored array, so readers never share a
    /// position.
    /// </summary>
    public Task<Stream?> ReadBodyAsync(SavedProjectId collection,
                                       RequestId request,
                                       CancellationToken cancellationToken)
        => Task.FromResult<Stream?>(_kept.TryGetValue((collection, request), out (KeptResponse response, byte[] body) kept)
                                        ? new MemoryStream(kept.body, writable: false)
                                        : null);

    public Task ForgetAsync(SavedProjectId collection, RequestId request, CancellationToken cancellationToken)
    {
        _kept.TryRemove((collection, request), out _);
        return Task.CompletedTask;
    }

    public Task ForgetAsync(SavedProjectId collection,
                            IReadOnlyCollection<RequestId> requests,
                            CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(requests);
        foreach (RequestId request in requests)
        {
            _kept.TryRemove((collection, request), out _);
        }

        return Task.CompletedTask;
    }

    public Task ForgetAsync(SavedProjectId collection, CancellationToken cancellationToken)
    {
        // ConcurrentDictionary.Keys is a snapshot, so removing entries inside the loop does not
        // disturb it.
        foreach ((SavedProjectId Collection, RequestId Request) key in _kept.Keys.Where(key => key.Collection == collection))
        {
            _kept.TryRemove(key, out _);
        }

        return Task.CompletedTask;
    }

    /// <summary>The body a request received, held in memory until it is kept.</summary>
    private sealed class BodyInMemory : IIncomingBody
    {
        /// <summary>
        /// The buffer grows as the body is written through Content. It stays readable after
        /// DisposeAsync, which does nothing, so KeepAsync can still copy it.
        /// </summary>
        public MemoryStream Bytes { get; } = new();

        public Stream Content => Bytes;

        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }
}
