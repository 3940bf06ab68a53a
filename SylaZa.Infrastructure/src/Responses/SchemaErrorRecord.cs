namespace SylaZa.Infrastructure.Responses;

/// <summary>One point at which a received body failed a schema, as it is held on disk.</summary>
internal sealed record SchemaErrorRecord
{
    /// <summary>Where in the body the failure relates.</summary>
    public required string Path { get; init; }

    /// <summary>The kind of schema failure.</summary>
    public required string Kind { get; init; }

    /// <summary>What the schema stated.</summary>
    public required string[] Subjects { get; init; }

    /// <summary>What was received.</summary>
    public required string? Received { get; init; }

    /// <summary>The description of the failure.</summary>
    public required string Message { get; init; }
}
