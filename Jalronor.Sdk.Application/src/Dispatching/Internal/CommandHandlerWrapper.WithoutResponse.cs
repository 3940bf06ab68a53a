/*
 * Dispatches a command with no response. It casts the command to its concrete type and then,
 * inside a traced run that GuardAsync ties to the scope's end, tells observers and resolves the
 * behaviors. It then calls the handler either directly or through those behaviors. The handler
 * gets the token GuardAsync hands out, not the caller's raw token.
 */
namespace Jalronor.Sdk.Application.Dispatching.Internal;

using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Pipeline;
using Jalronor.Sdk.Application.Telemetry;

internal sealed class CommandHandlerWrapper<TCommand>
    : CommandHandlerWrapperBase
    where TCommand : ICommand
{
    public override Task HandleAsync(ICommand command, DispatchScope scope, CancellationToken cancellationToken)
    {
        // Throws InvalidCastException when the command is not a TCommand.
        TCommand typedCommand = (TCommand)(object)command;
        return DispatchTrace.TrackAsync("command", typeof(TCommand), () =>
            scope.GuardAsync(token =>
            {
                scope.TellObservers(typeof(TCommand));
                IPipelineBehavior<TCommand, Unit>[] behaviors = scope.All<IPipelineBehavior<TCommand, Unit>>();
                // With no behaviors, the handler runs without building a delegate chain. Behaviors
                // are typed on a response, so the handler's plain Task is adapted to Unit.
                return behaviors.Length == 0
                    ? HandleAsync(typedCommand, scope, token)
                    : RequestPipeline.RunAsync(typedCommand, behaviors, async () =>
                    {
                        await HandleAsync(typedCommand, scope, token).ConfigureAwait(false);
                        return Unit.Value;
                    }, token);
            }, cancellationToken), scope.Ended);
    }

    private static Task HandleAsync(TCommand command, DispatchScope scope, CancellationToken cancellationToken)
    {
        // The handler is resolved from the scope's provider on every dispatch and is not cached. A
        // missing registration throws HandlerNotFoundException, which GuardAsync turns into an
        // OperationCanceledException only if the scope has ended.
        ICommandHandler<TCommand> handler =
            scope.Services.GetService<ICommandHandler<TCommand>>()
            ?? throw new HandlerNotFoundException(typeof(ICommandHandler<TCommand>));

        return handler.HandleAsync(command, cancellationToken);
    }
}
