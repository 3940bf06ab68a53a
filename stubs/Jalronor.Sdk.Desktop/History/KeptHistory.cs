// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.History), not to be had: written from its callers.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jalronor.Sdk.Desktop.History;

/// <summary>A scope's history as its file holds it: each entry with its item as JSON.</summary>
internal sealed record KeptHistory
{
    public static KeptHistory Empty { get; } = new();

    public IReadOnlyList<KeptHistoryEntry> Entries { get; init; } = [];
}

internal sealed record KeptHistoryEntry
{
    public required Guid Id { get; init; }

    public required DateTimeOffset LastRun { get; init; }

    public required int Runs { get; init; }

    public bool HasAttachment { get; init; }

    public required JsonElement Item { get; init; }
}

[JsonSourceGenerationOptions(JsonSerializerDefaults.Web, WriteIndented = true)]
[JsonSerializable(typeof(KeptHistory))]
internal sealed partial class HistoryJsonContext : JsonSerializerContext;
