namespace SylaZa.Contracts.Transfer;

/// <summary>A document referenced by an RFD descriptor, fetched beside the document.</summary>
public sealed record ReferencedDocument
{
    /// <summary>The referenced resource address.</summary>
    public required string Address { get; init; }

    /// <summary>The length, in bytes.</summary>
    public required long Bytes { get; init; }
}
