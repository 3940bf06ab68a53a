namespace SylaZa.Contracts.Transfer;

/// <summary>The answer to importing a collection: the new collection's id, or why it was refused.</summary>
public sealed record CollectionImportAnswer
{
    /// <summary>The new collection's id, or <c>null</c> when refused.</summary>
    public Guid? CreatedId { get; init; }

    /// <summary>Why the import was refused, or <c>null</c> when it succeeded.</summary>
    public CollectionImportRefusal? Refusal { get; init; }

    /// <summary>The collection was created.</summary>
    public static CollectionImportAnswer Created(Guid id) => new() { CreatedId = id };

    /// <summary>The import was refused.</summary>
    public static CollectionImportAnswer Refused(CollectionImportRefusal refusal) => new() { Refusal = refusal };
}
