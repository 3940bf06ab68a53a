namespace SylaZa.Contracts.Transfer;

/// <summary>The answer to exporting a collection: written, or refused with a reason.</summary>
public sealed record CollectionExportAnswer
{
    /// <summary>Why the export was refused, or <c>null</c> when it was written.</summary>
    public CollectionExportRefusal? Refusal { get; init; }

    /// <summary>The export was written.</summary>
    public static CollectionExportAnswer Done() => new();

    /// <summary>The export was refused.</summary>
    public static CollectionExportAnswer Refused(CollectionExportRefusal refusal) => new() { Refusal = refusal };
}
