/*
 * Contract for a command whose handling yields an asynchronous sequence of TItem, matched to the
 * command's IStreamCommand<TItem>.
 */
using Jalronor.Sdk.Application.Commands;

using System.Collections.Generic;
using System.Threading;

namespace Jalronor.Sdk.Application.Handlers;

public interface IStreamCommandHandler<in TCommand, TItem> where TCommand : IStreamCommand<TItem>
{
    IAsyncEnumerable<TItem> Handle(TCommand command, CancellationToken cancellationToken);
}
