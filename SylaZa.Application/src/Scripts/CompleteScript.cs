using System;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using SylaZa.Contracts.Scripts;

namespace SylaZa.Application.Scripts;

/// <summary>What a member after the caret could be, asked of the script the editor holds.</summary>
public sealed record CompleteScript(string Text, int Line, int Column) : IQuery<ScriptCompletion?>;

/// <summary>Asks the completions for the text at the caret.</summary>
internal sealed class CompleteScriptHandler : IQueryHandler<CompleteScript, ScriptCompletion?>
{
    /// <summary>
    /// The completions are worked out at once on the calling thread, so the task is already
    /// complete and the token is never checked.
    /// </summary>
    public Task<ScriptCompletion?> HandleAsync(CompleteScript query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        // A null Text in the query throws ArgumentNullException here rather than returning no
        // completions.
        return Task.FromResult(ScriptCompletions.At(query.Text, query.Line, query.Column));
    }
}
