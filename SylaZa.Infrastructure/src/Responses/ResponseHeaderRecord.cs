namespace SylaZa.Infrastructure.Responses;

/// <summary>A response header as it is held on disk.</summary>
internal sealed record ResponseHeaderRecord
{
    /// <summary>The name the header was received under.</summary>
    public required string Name { get; init; }

    /// <summary>The header's value.</summary>
    public required string Value { get; init; }
}
