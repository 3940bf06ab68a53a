// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.History), not to be had: written from its callers.
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>Dismisses the note that a scope's unreadable history was set aside.</summary>
public sealed record DismissHistorySetAside(string Name, string Scope) : ICommand;

internal sealed class DismissHistorySetAsideHandler(IServiceProvider services) : ICommandHandler<DismissHistorySetAside>
{
    public Task HandleAsync(DismissHistorySetAside command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        return services.GetRequiredKeyedService<IExecutionHistory>(command.Name).DismissSetAsideAsync(command.Scope, cancellationToken);
    }
}
