namespace SylaZa.Domain.Requests;

/// <summary>
/// A path parameter's value: the name of a ":name" segment and the value it stands for.
/// </summary>
public sealed record PathValue
{
    /// <summary>
    /// Compared with the names PathParameters.Read returns, which match ordinally, so case matters.
    /// </summary>
    public required string Name { get; init; }
    public required string Value { get; init; }
}
