namespace SylaZa.Application.Sending;

using Jalronor.Sdk.Application.Queries;
using SylaZa.Contracts.Sending;

/// <summary>Asks every variable in scope of each given request or folder.</summary>
public sealed record GetVariablesInScopes(Guid CollectionId) : IQuery<VariablesInScopes>
{
    /// <summary>The requests whose variables to explain.</summary>
    public IReadOnlyList<Guid> Requests { get; init; } = [];

    /// <summary>The folders whose variables to explain.</summary>
    public IReadOnlyList<Guid?> Folders { get; init; } = [];
}
