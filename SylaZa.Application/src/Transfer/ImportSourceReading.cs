using SylaZa.Contracts.Transfer;

namespace SylaZa.Application.Transfer;

/// <summary>What one picked file was: a collection, or the reason it is not one.</summary>
public sealed record ImportSourceReading
{
    /// <summary>The collection that was read, when the file holds one.</summary>
    public ImportedCollection? Collection { get; init; }

    /// <summary>What was wrong, when nothing was read.</summary>
    public ImportSourceRefusal Refusal { get; init; }
}
