/*
 * Adapts an untyped stream-query dispatch to its typed handler. The query is cast to TQuery, then
 * opened through the stream pipeline inside the scope's guard and a stream trace keyed by the
 * query type.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Pipeline;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Application.Telemetry;

using Microsoft.Extensions.DependencyInjection;

using System.Collections.Generic;
using System.Threading;

namespace Jalronor.Sdk.Application.Dispatching.Internal;

internal sealed class StreamQueryHandlerWrapper<TQuery, TItem> : StreamQueryHandlerWrapperBase<TItem>
    where TQuery : IStreamQuery<TItem>
{
    public override IAsyncEnumerable<TItem> Handle(
        IStreamQuery<TItem> query,
        DispatchScope scope,
        CancellationToken cancellationToken)
    {
        var typedQuery = (TQuery)query;
        // The handler is resolved from the scope only when the pipeline invokes the innermost
        // delegate, so a missing registration surfaces at that point as HandlerNotFoundException.
        return DispatchTrace.TrackStream<TItem>(ApplicationTelemetry.Stream, typeof(TQuery), enumeration => scope.Guard<TItem>(token =>
            StreamPipeline.Open<TQuery, TItem>(typedQuery, scope,
                () => (scope.Services.GetService<IStreamQueryHandler<TQuery, TItem>>()
                    ?? throw new HandlerNotFoundException(typeof(IStreamQueryHandler<TQuery, TItem>))).Handle(typedQuery, token),
                token), enumeration), scope.Ended, cancellationToken);
    }
}
