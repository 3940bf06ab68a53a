/*
 * Dispatches a query with no response. The query is traced and guarded against the scope's end,
 * observers are told, and the handler runs either directly or under the behaviors resolved once
 * per scope. The handler receives GuardAsync's linked token.
 */
namespace Jalronor.Sdk.Application.Dispatching.Internal;

using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Pipeline;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Application.Telemetry;

internal sealed class QueryHandlerWrapper<TQuery>
    : QueryHandlerWrapperBase
    where TQuery : IQuery
{
    public override Task HandleAsync(IQuery query, DispatchScope scope, CancellationToken cancellationToken)
    {
        // Throws InvalidCastException when the query is not a TQuery.
        TQuery typedQuery = (TQuery)(object)query;
        return DispatchTrace.TrackAsync("query", typeof(TQuery), () =>
            scope.GuardAsync(token =>
            {
                scope.TellObservers(typeof(TQuery));
                IPipelineBehavior<TQuery, Unit>[] behaviors = scope.All<IPipelineBehavior<TQuery, Unit>>();
                // Behaviors are typed on a response, so on the pipeline path the handler's plain
                // Task is adapted to return Unit. With no behaviors, that adaptation is skipped.
                return behaviors.Length == 0
                    ? HandleAsync(typedQuery, scope, token)
                    : RequestPipeline.RunAsync(typedQuery, behaviors, async () =>
                    {
                        await HandleAsync(typedQuery, scope, token).ConfigureAwait(false);
                        return Unit.Value;
                    }, token);
            }, cancellationToken), scope.Ended);
    }

    private static Task HandleAsync(TQuery query, DispatchScope scope, CancellationToken cancellationToken)
    {
        // The handler is resolved on every dispatch. A missing registration throws
        // HandlerNotFoundException.
        IQueryHandler<TQuery> handler =
            scope.Services.GetService<IQueryHandler<TQuery>>()
            ?? throw new HandlerNotFoundException(typeof(IQueryHandler<TQuery>));

        return handler.HandleAsync(query, cancellationToken);
    }
}
