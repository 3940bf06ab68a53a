namespace Jalronor.Sdk.Application.Dispatching.Internal;

using Jalronor.Sdk.Application.Pipeline;

/// <summary>
/// Runs a request through the behaviors of the resolving scope, each one wrapping the one after it ending with the
/// handler, so they run outermost to innermost and then unwind in the opposite order once the handler has finished.
/// Shared by the command and query dispatch wrappers so every request pipeline wires its behaviors the same way, the
/// behaviors themselves being what differ between requests.
/// </summary>
internal static class RequestPipeline
{
    public static Task<TResponse> RunAsync<TRequest, TResponse>(
        TRequest request,
        IPipelineBehavior<TRequest, TResponse>[] behaviors,
        RequestHandlerDelegate<TResponse> handler,
        CancellationToken cancellationToken)
    {
        RequestHandlerDelegate<TResponse> next = handler;
        // Built from the last behavior back so behaviors[0] ends outermost. For [A, B] the chain
        // is A(B(handler)).
        for (int at = behaviors.Length - 1; at >= 0; at--)
        {
            IPipelineBehavior<TRequest, TResponse> behavior = behaviors[at];
            // Copied to a local so each lambda captures its own inner delegate, not the variable
            // that is reassigned on the next pass.
            RequestHandlerDelegate<TResponse> inner = next;
            next = () => behavior.HandleAsync(request, inner, cancellationToken);
        }

        // Nothing runs until here; building the chain only allocates delegates.
        return next();
    }
}
