/*
 * Holds the session's global variables in one field, starting from GlobalVariables.None. SaveAsync
 * replaces them and ReadAsync returns the latest.
 */
using System.Threading;
using SylaZa.Application.Environments;
using SylaZa.Domain.Environments;

namespace SylaZa.Cli.Workspace;

/// <summary>
/// Holds the global variables for the session in memory.
/// </summary>
internal sealed class WorkspaceGlobals : IGlobalVariablesRepository
{
    private GlobalVariables _globals = GlobalVariables.None;

    public Task<StoredGlobalVariables> ReadAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The volatile read pairs with the volatile write in SaveAsync, so a save on one thread is
        // seen by a later read on another without a lock; the last save wins.
        return Task.FromResult(new StoredGlobalVariables
                               {
                                   Globals = Volatile.Read(ref _globals)
                               });
    }

    public Task SaveAsync(GlobalVariables globals, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(globals);
        cancellationToken.ThrowIfCancellationRequested();
        Volatile.Write(ref _globals, globals);
        return Task.CompletedTask;
    }
}
