using SylaZa.Application.Runs;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;

namespace SylaZa.Ui.Components.Runs;

/// <summary>
/// Forgets a run everywhere this client holds it: its tree rows and its saved report.
///
/// One command carries the id to both, so a component asks the application once rather
/// than each.
/// </summary>
[NotCountedAsFeature]
public sealed record ForgetRunShown(Guid RunId) : ICommand;

internal sealed class ForgetRunShownHandler : ICommandHandler<ForgetRunShown>
{
    private readonly IDispatcher _dispatcher;
    private readonly RunTrees _trees;

    public ForgetRunShownHandler(IDispatcher dispatcher, RunTrees trees)
    {
        ArgumentNullException.ThrowIfNull(dispatcher);
        ArgumentNullException.ThrowIfNull(trees);

        _dispatcher = dispatcher;
        _trees = trees;
    }

    public Task HandleAsync(ForgetRunShown command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        // The local tree rows go first, so a tree asked for meanwhile can't lay out steps whose
        // report is being forgotten.
        _trees.Forget(command.RunId);

        // The saved report is forgotten through the application; its task is returned, so the
        // caller's await covers it.
        return _dispatcher.SendAsync(new ForgetRun(command.RunId), cancellationToken);
    }
}
