/*
 * Dispatches a streaming command. Guard opens the stream only when its sequence is first advanced,
 * through StreamPipeline, which tells observers, wraps the stream behaviors and finally calls the
 * lambda here. Every later step is bracketed by Guard as well, so a failure after the scope ended
 * surfaces as a cancellation.
 */
namespace Jalronor.Sdk.Application.Dispatching.Internal;

using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Pipeline;
using Jalronor.Sdk.Application.Telemetry;

internal sealed class StreamCommandHandlerWrapper<TCommand, TItem>
    : StreamCommandHandlerWrapperBase<TItem>
    where TCommand : IStreamCommand<TItem>
{
    public override IAsyncEnumerable<TItem> Handle(IStreamCommand<TItem> command, DispatchScope scope, CancellationToken cancellationToken)
    {
        TCommand typedCommand = (TCommand)(object)command;
        return DispatchTrace.TrackStream("command", typeof(TCommand), enumeration =>
            scope.Guard(token => StreamPipeline.Open<TCommand, TItem>(typedCommand, scope, () =>
            {
                // The handler is resolved only when the innermost behavior calls next, or at open
                // when there are no behaviors. The token is Guard's, tied to the scope's end and,
                // when it can be cancelled, to the enumeration's token.
                IStreamCommandHandler<TCommand, TItem> handler =
                    scope.Services.GetService<IStreamCommandHandler<TCommand, TItem>>()
                    ?? throw new HandlerNotFoundException(typeof(IStreamCommandHandler<TCommand, TItem>));

                return handler.Handle(typedCommand, token);
            }, token), enumeration), scope.Ended, cancellationToken);
    }
}
