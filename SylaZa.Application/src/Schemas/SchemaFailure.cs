namespace SylaZa.Application.Schemas;

// One violation from the engine that does the judging, before it has been translated
// into the words the pad speaks. Keyword and SchemaLocation are what the engine says
// in its own vocabulary: which keyword failed, and where in the schema it sits.
public sealed record SchemaFailure
{
    /// <summary>
    /// An empty keyword marks a failure that names no keyword of its own, such as the ones under
    /// additionalProperties that KindOf reads from SchemaLocation.
    /// </summary>
    public required string Keyword { get; init; }

    // The engine's own sentence.
    public required string Message { get; init; }

    // Where in the instance the failure stands, as a JSON Pointer.
    public required string Location { get; init; }

    // Where in the schema the failing keyword sits, as a JSON Pointer into the schema.
    public string SchemaLocation { get; init; } = string.Empty;
}
