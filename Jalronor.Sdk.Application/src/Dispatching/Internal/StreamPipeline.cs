namespace Jalronor.Sdk.Application.Dispatching.Internal;

using Jalronor.Sdk.Application.Pipeline;

/// <summary>
/// Opens a stream request through the stream behaviors of the resolving scope, each one wrapping the opening of the
/// one after it ending with the handler, so the opening runs outermost to innermost. Observers are told of the request
/// before the behaviors are resolved. Shared by every stream dispatch wrapper.
/// </summary>
internal static class StreamPipeline
{
    public static IAsyncEnumerable<TItem> Open<TRequest, TItem>(
        TRequest request,
        DispatchScope scope,
        StreamHandlerDelegate<TItem> handler,
        CancellationToken cancellationToken)
    {
        // Observers are told of the request before behaviors are resolved, even if resolution or
        // the open then fails.
        scope.TellObservers(typeof(TRequest));
        IStreamPipelineBehavior<TRequest, TItem>[] behaviors = scope.All<IStreamPipelineBehavior<TRequest, TItem>>();
        StreamHandlerDelegate<TItem> next = handler;
        // Built from the last behavior back so behaviors[0] is outermost; for [A, B] the opening
        // runs A, then B, then the handler.
        for (int at = behaviors.Length - 1; at >= 0; at--)
        {
            IStreamPipelineBehavior<TRequest, TItem> behavior = behaviors[at];
            // Copied to a local so each lambda captures its own inner delegate.
            StreamHandlerDelegate<TItem> inner = next;
            next = () => behavior.Handle(request, inner, cancellationToken);
        }

        return next();
    }
}
