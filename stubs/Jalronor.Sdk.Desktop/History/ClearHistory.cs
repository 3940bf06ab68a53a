// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.History), not to be had: written from its callers.
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>Empties a scope of the history named <paramref name="Name"/>.</summary>
public sealed record ClearHistory(string Name, string Scope) : ICommand;

internal sealed class ClearHistoryHandler(IServiceProvider services) : ICommandHandler<ClearHistory>
{
    public Task HandleAsync(ClearHistory command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        return services.GetRequiredKeyedService<IExecutionHistory>(command.Name).ClearAsync(command.Scope, forgetSetAside: false, cancellationToken);
    }
}
