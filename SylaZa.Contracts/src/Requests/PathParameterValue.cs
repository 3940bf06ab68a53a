namespace SylaZa.Contracts.Requests;

/// <summary>One path-segment parameter as the Parameters tab shows it.</summary>
public sealed record PathParameterValue
{
    /// <summary>
    /// The parameter name without its leading colon.
    /// </summary>
    public required string Name { get; init; }

    public required string Value { get; init; }
}
