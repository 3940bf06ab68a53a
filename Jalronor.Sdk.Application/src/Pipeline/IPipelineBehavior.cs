using System.Threading;
using System.Threading.Tasks;

namespace Jalronor.Sdk.Application.Pipeline;

/// <summary>Delegate invoked to continue the pipeline.</summary>
public delegate Task<TResponse> RequestHandlerDelegate<TResponse>();

/// <summary>A behaviour wrapping request handling (validation, transactions, etc.).</summary>
public interface IPipelineBehavior<TRequest, TResponse>
{
    /// <summary>
    /// Call next at most once; not calling it short-circuits the handler and every later behaviour.
    /// </summary>
    Task<TResponse> HandleAsync(TRequest request, RequestHandlerDelegate<TResponse> next, CancellationToken cancellationToken);
}
