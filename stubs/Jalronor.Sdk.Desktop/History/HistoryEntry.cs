// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.History), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.History;

/// <summary>One kept item of a history, with when it last ran and how often.</summary>
public sealed record HistoryEntry<T>
{
    public required Guid Id { get; init; }

    public required DateTimeOffset LastRun { get; init; }

    public required int Runs { get; init; }

    /// <summary>True when the entry has a file kept beside it.</summary>
    public bool HasAttachment { get; init; }

    public required T Item { get; init; }
}
