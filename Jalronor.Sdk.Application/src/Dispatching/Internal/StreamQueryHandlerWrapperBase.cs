/*
 * Base that lets callers hold a stream-query wrapper knowing only the item type, then call Handle
 * polymorphically.
 */
using Jalronor.Sdk.Application.Queries;

using System.Collections.Generic;
using System.Threading;

namespace Jalronor.Sdk.Application.Dispatching.Internal;

internal abstract class StreamQueryHandlerWrapperBase<TItem>
{
    public abstract IAsyncEnumerable<TItem> Handle(
        IStreamQuery<TItem> query,
        DispatchScope scope,
        CancellationToken cancellationToken);
}
