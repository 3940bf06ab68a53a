/*
 * Defines a query carrying candidate scope-variable names, and a handler that answers it with the
 * nullable refusals computed by ScopeSettingsChecks.RefusalsOf, wrapped in an already completed
 * task.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Requests;

/// <summary>
/// Asks which of the candidate scope-variable names are refused.
/// </summary>
public sealed record CheckScopeVariables(IReadOnlyList<string> Names)
    : IQuery<IReadOnlyList<SylaZa.Contracts.Requests.ScopeVariableRefusal?>>;

internal sealed class CheckScopeVariablesHandler
    : IQueryHandler<CheckScopeVariables, IReadOnlyList<SylaZa.Contracts.Requests.ScopeVariableRefusal?>>
{
    public Task<IReadOnlyList<SylaZa.Contracts.Requests.ScopeVariableRefusal?>> HandleAsync(
        CheckScopeVariables query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // The check runs synchronously, so the returned task is complete on return and the
        // cancellation token is not consulted.
        return Task.FromResult<IReadOnlyList<SylaZa.Contracts.Requests.ScopeVariableRefusal?>>(
            ScopeSettingsChecks.RefusalsOf(query.Names));
    }
}
