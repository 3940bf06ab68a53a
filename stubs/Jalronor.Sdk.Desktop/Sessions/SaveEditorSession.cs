// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Sessions), not to be had: written from its callers.
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>Keeps <paramref name="Session"/> under <paramref name="Scope"/>.</summary>
public sealed record SaveEditorSession<T>(string Scope, T Session) : ICommand;

internal sealed class SaveEditorSessionHandler<T>(IEditorSessionStore<T> store) : ICommandHandler<SaveEditorSession<T>>
{
    public Task HandleAsync(SaveEditorSession<T> command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        return store.UpdateAsync(kept => kept.With(command.Scope, command.Session), cancellationToken);
    }
}
