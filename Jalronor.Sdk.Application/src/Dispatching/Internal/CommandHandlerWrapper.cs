/*
 * Dispatches a command that returns a TResponse. The handler's response flows back out through any
 * behaviors and then through GuardAsync, which still throws if the scope ended while the handler
 * ran.
 */
namespace Jalronor.Sdk.Application.Dispatching.Internal;

using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Pipeline;
using Jalronor.Sdk.Application.Telemetry;

internal sealed class CommandHandlerWrapper<TCommand, TResponse>
    : CommandHandlerWrapperBase<TResponse>
    where TCommand : ICommand<TResponse>
{
    public override Task<TResponse> HandleAsync(ICommand<TResponse> command, DispatchScope scope, CancellationToken cancellationToken)
    {
        // Throws InvalidCastException when the command is not a TCommand.
        TCommand typedCommand = (TCommand)(object)command;
        return DispatchTrace.TrackAsync("command", typeof(TCommand), () =>
            scope.GuardAsync(token =>
            {
                scope.TellObservers(typeof(TCommand));
                IPipelineBehavior<TCommand, TResponse>[] behaviors = scope.All<IPipelineBehavior<TCommand, TResponse>>();
                // The array comes from All, so it is built at most once per scope. An empty array
                // sends the call straight to the handler.
                return behaviors.Length == 0
                    ? HandleAsync(typedCommand, scope, token)
                    : RequestPipeline.RunAsync(typedCommand, behaviors,
                        () => HandleAsync(typedCommand, scope, token), token);
            }, cancellationToken), scope.Ended);
    }

    private static Task<TResponse> HandleAsync(TCommand command, DispatchScope scope, CancellationToken cancellationToken)
    {
        // A null from the provider means no handler is registered. GuardAsync passes the resulting
        // exception on unchanged unless the scope has ended.
        ICommandHandler<TCommand, TResponse> handler =
            scope.Services.GetService<ICommandHandler<TCommand, TResponse>>()
            ?? throw new HandlerNotFoundException(typeof(ICommandHandler<TCommand, TResponse>));

        return handler.HandleAsync(command, cancellationToken);
    }
}
