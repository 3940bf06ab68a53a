namespace SylaZa.Contracts.Transfer;

/// <summary>
/// One refinement a change to a collection carries: which part of it changed and how.
/// </summary>
public sealed record SpecificationChangeDetail
{
    /// <summary>
    /// Initializes a detail that names nothing.
    /// </summary>
    public SpecificationChangeDetail() => Name = string.Empty;

    /// <summary>The part of the collection that changed.</summary>
    public required SpecificationChangeKind Kind { get; init; }

    /// <summary>The named part — the header, constant, variable, or capture it concerns.</summary>
    public string Name { get; init; }

    /// <summary>The value before the change; null when it was added.</summary>
    public string? Before { get; init; }

    /// <summary>The value after the change; null when it was removed.</summary>
    public string? After { get; init; }
}
