namespace SylaZa.Contracts.Transfer;

/// <summary>
/// The source a specification was read from and when it was last read.
/// </summary>
public sealed record SpecificationSourceSummary
{
    /// <summary>The absolute file path, or the address, as the collection recorded it.</summary>
    public required string Location { get; init; }

    /// <summary>True when the location is an address rather than a file path.</summary>
    public required bool IsAddress { get; init; }

    /// <summary>The format the specification was detected as.</summary>
    public required CollectionImportFormat Format { get; init; }

    /// <summary>When it was last read.</summary>
    public required DateTimeOffset SyncedAt { get; init; }
}
