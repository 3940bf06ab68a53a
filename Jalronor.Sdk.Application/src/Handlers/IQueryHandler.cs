/*
 * Contracts for handling one query type, either with no result or returning the TResponse that the
 * query's IQuery<TResponse> declares.
 */
using Jalronor.Sdk.Application.Queries;

using System.Threading;
using System.Threading.Tasks;

namespace Jalronor.Sdk.Application.Handlers;

public interface IQueryHandler<in TQuery> where TQuery : IQuery
{
    Task HandleAsync(TQuery query, CancellationToken cancellationToken);
}

public interface IQueryHandler<in TQuery, TResponse> where TQuery : IQuery<TResponse>
{
    Task<TResponse> HandleAsync(TQuery query, CancellationToken cancellationToken);
}
