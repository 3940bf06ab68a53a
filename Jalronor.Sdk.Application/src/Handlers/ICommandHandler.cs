/*
 * Contracts for handling one command type, either with no result or producing a TResponse, where
 * TResponse is tied to the command's ICommand<TResponse>.
 */
using Jalronor.Sdk.Application.Commands;

using System.Threading;
using System.Threading.Tasks;

namespace Jalronor.Sdk.Application.Handlers;

public interface ICommandHandler<in TCommand> where TCommand : ICommand
{
    Task HandleAsync(TCommand command, CancellationToken cancellationToken);
}

public interface ICommandHandler<in TCommand, TResponse> where TCommand : ICommand<TResponse>
{
    Task<TResponse> HandleAsync(TCommand command, CancellationToken cancellationToken);
}
