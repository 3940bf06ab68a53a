namespace SylaZa.Contracts.Transfer;

/// <summary>What an import left out of the collection, and how many of it.</summary>
public sealed record CollectionImportOmission
{
    public required CollectionImportOmissionKind Kind { get; init; }

    public required int Count { get; init; }
}
