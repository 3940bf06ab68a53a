// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Layout), not to be had: written from its callers.
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>Forgets the arrangement kept for a scope; its windows start from the defaults again.</summary>
public sealed record ForgetWindowArrangement(string Scope) : ICommand;

internal sealed class ForgetWindowArrangementHandler(IWindowArrangements arrangements) : ICommandHandler<ForgetWindowArrangement>
{
    public Task HandleAsync(ForgetWindowArrangement command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        return arrangements.ForgetAsync(command.Scope, cancellationToken);
    }
}
