// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.History), not to be had: written from its callers.
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>Forgets all a scope of the history named <paramref name="Name"/> keeps, as when what the scope stood for is gone.</summary>
public sealed record ForgetHistoryScope(string Name, string Scope) : ICommand;

internal sealed class ForgetHistoryScopeHandler(IServiceProvider services) : ICommandHandler<ForgetHistoryScope>
{
    public Task HandleAsync(ForgetHistoryScope command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        return services.GetRequiredKeyedService<IExecutionHistory>(command.Name).ClearAsync(command.Scope, forgetSetAside: true, cancellationToken);
    }
}
