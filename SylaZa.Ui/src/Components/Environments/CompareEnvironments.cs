using SylaZa.Contracts.Environments;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Ui.Components.Environments;

/// <summary>
/// Whether the open environments differ from what was given: an environment
/// added, removed, renamed, or edited, or the Globals scope changed.
/// </summary>
/// <param name="Edited">The environments as the drawer shows them.</param>
/// <param name="Given">The environments as the drawer opened with them.</param>
/// <param name="EditedGlobals">The global scope as the drawer shows it.</param>
/// <param name="GivenGlobals">The global scope as the drawer opened with it.</param>
[NotCountedAsFeature]
public sealed record CompareEnvironments(IReadOnlyList<EnvironmentDraft> Edited, IReadOnlyList<EnvironmentDraft> Given, GlobalVariablesDraft EditedGlobals, GlobalVariablesDraft GivenGlobals) : IQuery<bool>;

/// <summary>
/// Answers without side effects, so the result is already complete and is handed back through a
/// finished task.
/// </summary>
internal sealed class CompareEnvironmentsHandler : IQueryHandler<CompareEnvironments, bool>
{
    public Task<bool> HandleAsync(CompareEnvironments query, CancellationToken cancellationToken)
    {
        // The globals are not checked here: no edited scope is a valid input and counts as
        // unchanged.
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(query.Edited);
        ArgumentNullException.ThrowIfNull(query.Given);
        // SequenceEqual compares in order with each draft's own equality, so reordering
        // environments counts as an edit, as does one added or removed. The globals are compared
        // only when the environments match.
        return Task.FromResult(!query.Edited.SequenceEqual(query.Given) || GlobalsEdited(query.EditedGlobals, query.GivenGlobals));
    }

    /// <summary>
    /// Whether the edited globals differ from the given ones. No edited scope
    /// counts as unchanged, an edited scope without a given one as changed.
    /// Otherwise only the rows a save persists are compared, so blank rows do
    /// not count as an edit.
    /// </summary>
    /// <param name="edited">The globals as the drawer shows them, or none.</param>
    /// <param name="given">The globals as the drawer opened with, or none.</param>
    /// <returns>Whether the scope was edited.</returns>
    internal static bool GlobalsEdited(GlobalVariablesDraft? edited, GlobalVariablesDraft? given)
        => edited is not null && (given is null || !Kept(edited.Variables).SequenceEqual(Kept(given.Variables)));

    /// <summary>
    /// The rows a save persists: the ones with either half set.
    /// </summary>
    /// <param name="variables">The rows of a draft.</param>
    /// <returns>The rows a save persists.</returns>
    private static IEnumerable<VariableDraft> Kept(IReadOnlyList<VariableDraft> variables)
        => variables.Where(variable => variable.Name.Length > 0 || variable.Value.Length > 0);
}
