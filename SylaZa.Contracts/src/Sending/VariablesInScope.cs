namespace SylaZa.Contracts.Sending;

/// <summary>Every variable a request or folder sees, each with its value and source, and the
/// built-in dynamic variables.</summary>
public sealed record VariablesInScope
{
    public required IReadOnlyList<ScopedVariable> Variables { get; init; }

    public required IReadOnlyList<ScopedDynamicVariable> Dynamics { get; init; }
}
