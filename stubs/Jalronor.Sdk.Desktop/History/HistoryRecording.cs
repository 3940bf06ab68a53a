// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.History), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.History;

/// <summary>The entry a recording kept.</summary>
public sealed record HistoryRecording(Guid Id);
