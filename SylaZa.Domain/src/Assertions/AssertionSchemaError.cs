namespace SylaZa.Domain.Assertions;

/// <summary>One JSON Schema error over the received body, in its machine-neutral form — what a report and the record carry in place of the library's own type.</summary>
public sealed record AssertionSchemaError
{
    /// <summary>Where in the received body the error is, as a JSON Pointer — empty for the body itself.</summary>
    public required string Path { get; init; }

    /// <summary>
    /// Which kind of rule the error broke.
    /// </summary>
    public required SchemaErrorKind Kind { get; init; }

    /// <summary>What the error names, such as member names or type names, and empty otherwise.</summary>
    public IReadOnlyList<string> Subjects { get; init; } = [];

    /// <summary>What was received where the error carries a value of its own, and otherwise null.</summary>
    public string? Received { get; init; }

    /// <summary>What is said of the error.</summary>
    public required string Message { get; init; }

    // The subjects are compared by their contents rather than by the list that holds them.
    public bool Equals(AssertionSchemaError? other)
        => other is not null && Path == other.Path && Kind == other.Kind && Received == other.Received &&
           Message == other.Message && Subjects.SequenceEqual(other.Subjects);

    /// <summary>
    /// Only the subject count enters the hash, which keeps it consistent with Equals comparing
    /// subjects by contents.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Path, Kind, Received, Message, Subjects.Count);
}
