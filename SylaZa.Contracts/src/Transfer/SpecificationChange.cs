namespace SylaZa.Contracts.Transfer;

/// <summary>
/// One change a replacement specification makes to a collection: the operation it describes,
/// when its automation is already in flight, and the refinements it came marked with.
/// </summary>
public sealed record SpecificationChange
{
    /// <summary>
    /// Initializes a change with nothing carried on it.
    /// </summary>
    public SpecificationChange() => Details = [];

    /// <summary>The operation key the change concerns.</summary>
    public required string Key { get; init; }

    /// <summary>The declared name; empty when none was declared.</summary>
    public required string Name { get; init; }

    /// <summary>The HTTP method the specification declares.</summary>
    public required string Method { get; init; }

    /// <summary>The URL the specification declares.</summary>
    public required string Url { get; init; }

    /// <summary>The folder path, for a change that concerns a folder.</summary>
    public string? Folder { get; init; }

    /// <summary>The automation request in flight, for a change that concerns one; null otherwise.</summary>
    public Guid? RequestId { get; init; }

    /// <summary>The refinements the change is marked with.</summary>
    public IReadOnlyList<SpecificationChangeDetail> Details { get; init; }
}
