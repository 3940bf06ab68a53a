namespace SylaZa.Contracts.Requests;

/// <summary>Uma linha do snapshot: header, query param ou variável.</summary>
public sealed record RequestRow
{
    public required string Name { get; init; }
    public required string Value { get; init; }
    public required bool Enabled { get; init; }
    /// <summary>
    /// This is the only optional member; if it is omitted it defaults to an empty string.
    /// </summary>
    public string Description { get; init; } = string.Empty;
}
