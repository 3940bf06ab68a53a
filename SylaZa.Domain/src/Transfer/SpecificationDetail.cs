using Jalronor.Sdk.Domain;

namespace SylaZa.Domain.Transfer;

/// <summary>
/// A specified element's fields before and after an import.
/// </summary>
public sealed record SpecificationDetail
{
    /// <summary>What this detail is of.</summary>
    public required SpecificationDetailKind Kind { get; init; }

    /// <summary>The operation's method and URL or the other element's name.</summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>The element's field before the import, empty where the import introduced it.</summary>
    public string? Before { get; init; }

    /// <summary>The element's field after the import, empty where the import removed it.</summary>
    public string? After { get; init; }
}
