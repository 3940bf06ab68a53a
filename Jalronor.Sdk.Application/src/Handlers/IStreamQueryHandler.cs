/*
 * Contract for a query answered as an asynchronous sequence of TItem, which
 * StreamQueryHandlerWrapper resolves from each dispatch scope.
 */
using Jalronor.Sdk.Application.Queries;

using System.Collections.Generic;
using System.Threading;

namespace Jalronor.Sdk.Application.Handlers;

public interface IStreamQueryHandler<in TQuery, TItem> where TQuery : IStreamQuery<TItem>
{
    IAsyncEnumerable<TItem> Handle(TQuery query, CancellationToken cancellationToken);
}
