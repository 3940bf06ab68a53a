namespace SylaZa.Contracts.Sending;

/// <summary>One header of an answer, in the order received.</summary>
public sealed record ResponseHeader
{
    /// <summary>The header's name, exactly as the server sent it.</summary>
    public required string Name { get; init; }

    /// <summary>The header's value.</summary>
    public required string Value { get; init; }
}
