/*
 * Lets a caller holding only IStreamCommand<TItem> reach the typed stream wrapper.
 */
namespace Jalronor.Sdk.Application.Dispatching.Internal;

using Jalronor.Sdk.Application.Commands;

internal abstract class StreamCommandHandlerWrapperBase<TItem>
{
    public abstract IAsyncEnumerable<TItem> Handle(IStreamCommand<TItem> command, DispatchScope scope, CancellationToken cancellationToken);
}
