using SylaZa.Contracts.Environments;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Environments;

/// <summary>The app's global variables as the globals editor's one draft.</summary>
public sealed record GetGlobalVariables : IQuery<GlobalVariablesDraft>
{
    /// <summary>Whether the secret variables' values are read from the secret store.</summary>
    public bool WithSecrets { get; init; }
}
