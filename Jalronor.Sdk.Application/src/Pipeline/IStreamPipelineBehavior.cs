using System.Collections.Generic;
using System.Threading;

namespace Jalronor.Sdk.Application.Pipeline;

/// <summary>Delegate invoked to continue the streaming pipeline.</summary>
public delegate IAsyncEnumerable<TItem> StreamHandlerDelegate<TItem>();

/// <summary>A behaviour wrapping streaming request handling (observation, tracing, etc.).</summary>
public interface IStreamPipelineBehavior<TRequest, TItem>
{
    /// <summary>
    /// Not calling next skips the handler; the returned sequence replaces what the caller
    /// enumerates.
    /// </summary>
    IAsyncEnumerable<TItem> Handle(TRequest request, StreamHandlerDelegate<TItem> next, CancellationToken cancellationToken);
}
