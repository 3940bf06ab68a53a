/*
 * Untyped entry points that let a caller holding only IQuery or IQuery<TResponse> reach the typed
 * query wrappers.
 */
namespace Jalronor.Sdk.Application.Dispatching.Internal;

using Jalronor.Sdk.Application.Queries;

internal abstract class QueryHandlerWrapperBase
{
    public abstract Task HandleAsync(IQuery query, DispatchScope scope, CancellationToken cancellationToken);
}

internal abstract class QueryHandlerWrapperBase<TResponse>
{
    public abstract Task<TResponse> HandleAsync(IQuery<TResponse> query, DispatchScope scope, CancellationToken cancellationToken);
}
