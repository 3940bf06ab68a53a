/*
 * Dispatches a query that returns a TResponse. The query is guarded against the scope's end,
 * observed, and run directly or through the scope's behaviors. The response is returned only if
 * the scope has not ended by the time the handler finishes.
 */
namespace Jalronor.Sdk.Application.Dispatching.Internal;

using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Pipeline;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Application.Telemetry;

internal sealed class QueryHandlerWrapper<TQuery, TResponse>
    : QueryHandlerWrapperBase<TResponse>
    where TQuery : IQuery<TResponse>
{
    public override Task<TResponse> HandleAsync(IQuery<TResponse> query, DispatchScope scope, CancellationToken cancellationToken)
    {
        // Throws InvalidCastException when the query is not a TQuery.
        TQuery typedQuery = (TQuery)(object)query;
        return DispatchTrace.TrackAsync("query", typeof(TQuery), () =>
            scope.GuardAsync(token =>
            {
                scope.TellObservers(typeof(TQuery));
                IPipelineBehavior<TQuery, TResponse>[] behaviors = scope.All<IPipelineBehavior<TQuery, TResponse>>();
                // Behaviors come from All, so they are resolved at most once per scope. When there
                // are none, the handler's task is returned as is.
                return behaviors.Length == 0
                    ? HandleAsync(typedQuery, scope, token)
                    : RequestPipeline.RunAsync(typedQuery, behaviors,
                        () => HandleAsync(typedQuery, scope, token), token);
            }, cancellationToken), scope.Ended);
    }

    private static Task<TResponse> HandleAsync(TQuery query, DispatchScope scope, CancellationToken cancellationToken)
    {
        // A null from the provider means no handler is registered. The resulting exception is
        // converted to a cancellation only if the scope has ended.
        IQueryHandler<TQuery, TResponse> handler =
            scope.Services.GetService<IQueryHandler<TQuery, TResponse>>()
            ?? throw new HandlerNotFoundException(typeof(IQueryHandler<TQuery, TResponse>));

        return handler.HandleAsync(query, cancellationToken);
    }
}
