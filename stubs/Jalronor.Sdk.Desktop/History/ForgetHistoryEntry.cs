// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.History), not to be had: written from its callers.
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>Forgets one entry of the history named <paramref name="Name"/>, and what is kept beside it.</summary>
public sealed record ForgetHistoryEntry(string Name, string Scope, Guid Id) : ICommand;

internal sealed class ForgetHistoryEntryHandler(IServiceProvider services) : ICommandHandler<ForgetHistoryEntry>
{
    public Task HandleAsync(ForgetHistoryEntry command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        return services.GetRequiredKeyedService<IExecutionHistory>(command.Name).ForgetAsync(command.Scope, command.Id, cancellationToken);
    }
}
