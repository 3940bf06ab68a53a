namespace SylaZa.Contracts.Sending;

/// <summary>The variables in scope of several requests and folders at once, each list in the
/// order and length of the ids asked for.</summary>
public sealed record VariablesInScopes
{
    public required IReadOnlyList<VariablesInScope> OfRequests { get; init; }

    public required IReadOnlyList<VariablesInScope> OfFolders { get; init; }
}
