namespace SylaZa.Domain.GraphQl;

/// <summary>The outcome of reading a GraphQL document: the document we understood (when the text was well formed) and/or the error we did not (when it was not).</summary>
public sealed record GraphQlReading
{
    /// <summary>The readable document, or <see langword="null"/> when the text was not even well formed.</summary>
    public GraphQlDocument? Document { get; init; }
    /// <summary>The parse failure, or <see langword="null"/> when the document read cleanly.</summary>
    public GraphQlSyntaxError? Error { get; init; }
}
