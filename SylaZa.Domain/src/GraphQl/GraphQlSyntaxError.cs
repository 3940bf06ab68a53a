namespace SylaZa.Domain.GraphQl;

/// <summary>One reason a document is not syntactically valid, with where it broke.</summary>
public sealed record GraphQlSyntaxError
{
    /// <summary>Offset into the submitted text.</summary>
    public required int Offset { get; init; }

    /// <summary>Why the document did not parse.</summary>
    public required string Message { get; init; }
}
