using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Queries;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Jalronor.Sdk.Application.Dispatching;

/// <summary>
/// Dispatches commands and queries to their single registered handlers through the CQRS
/// pipeline. Requests are dispatched polymorphically (against <c>ICommand</c> /
/// <c>IQuery&lt;TResponse&gt;</c>) rather than by their behavioural marker interfaces, so
/// any handler in the application layer, for any application type, can be reached.
/// </summary>
public interface IDispatcher
{
    /// <summary>
    /// Each overload routes to a single handler; a missing handler fails the dispatch rather than
    /// being skipped.
    /// </summary>
    Task SendAsync(ICommand command, CancellationToken cancellationToken = default);

    Task<TResponse> SendAsync<TResponse>(ICommand<TResponse> command, CancellationToken cancellationToken = default);

    Task QueryAsync(IQuery query, CancellationToken cancellationToken = default);

    Task<TResponse> QueryAsync<TResponse>(IQuery<TResponse> query, CancellationToken cancellationToken = default);

    /// <summary>
    /// Streams are lazy; dispatch work starts only when enumeration begins.
    /// </summary>
    IAsyncEnumerable<TItem> Stream<TItem>(IStreamQuery<TItem> query, CancellationToken cancellationToken = default);

    /// <summary>
    /// Stream commands share the stream dispatch path but are resolved against
    /// IStreamCommandHandler.
    /// </summary>
    IAsyncEnumerable<TItem> Stream<TItem>(IStreamCommand<TItem> command, CancellationToken cancellationToken = default);
}
