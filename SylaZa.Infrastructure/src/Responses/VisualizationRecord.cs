namespace SylaZa.Infrastructure.Responses;

/// <summary>A response's visualization, as it is held on disk.</summary>
internal sealed record VisualizationRecord
{
    /// <summary>The template's source text.</summary>
    public required string Template { get; init; }

    /// <summary>The data the template was rendered with, serialised.</summary>
    public required string Data { get; init; }
}
