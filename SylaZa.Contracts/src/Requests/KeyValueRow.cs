/*
 * Holds one name and value pair with an on/off flag.
 */
namespace SylaZa.Contracts.Requests;

public sealed record KeyValueRow
{
    public required string Name { get; init; }
    public required string Value { get; init; }
    public required bool Enabled { get; init; }
    /// <summary>
    /// Optional; false unless set.
    /// </summary>
    public bool Secret { get; init; }
}
