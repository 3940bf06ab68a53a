using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Application.Dispatching.Internal;

/// <summary>
/// Represents a wrapper around an <see cref="ICommandHandler{TCommand}"/> instance.
/// </summary>
internal abstract class CommandHandlerWrapperBase
{
    /// <summary>
    /// Being non-generic, this base lets one cache hold wrappers for any command type. Each
    /// subclass fixes its concrete command type.
    /// </summary>
    public abstract Task HandleAsync(ICommand command, DispatchScope scope, CancellationToken cancellationToken);
}

/// <summary>
/// Represents a wrapper around an <see cref="ICommandHandler{TCommand}"/> instance.
/// </summary>
internal abstract class CommandHandlerWrapperBase<TResponse>
{
    /// <summary>
    /// Generic only over the response, so the dispatcher can cast a cached object once it knows
    /// TResponse.
    /// </summary>
    public abstract Task<TResponse> HandleAsync(ICommand<TResponse> command, DispatchScope scope, CancellationToken cancellationToken);
}
