using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Requests;

/// <summary>A scope's draft, judged — the saved settings bits and their script texts.</summary>
/// <param name="Settings">The draft as the scopes editor holds it.</param>
public sealed record GetScopeSettingsValidity(ScopeSettingsDraft Settings) : IQuery<ScopeSettingsValidity>;

/// <summary>
/// Reads no storage; the verdict depends only on the draft passed in.
/// </summary>
internal sealed class GetScopeSettingsValidityHandler : IQueryHandler<GetScopeSettingsValidity, ScopeSettingsValidity>
{
    public Task<ScopeSettingsValidity> HandleAsync(GetScopeSettingsValidity query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // The draft is judged as sent, so unsaved edits are checked too.
        return Task.FromResult(ScopeSettingsChecks.ValidityOf(query.Settings));
    }
}
