namespace SylaZa.Domain.Scripts;

/// <summary>
/// What a visualizing script's last run left to show: a document built from
/// Handlebars and the response's data.
/// </summary>
/// <param name="Template">The Handlebars template, kept exactly as it is.</param>
/// <param name="Data">The JSON the template reads, serialized.</param>
public sealed record Visualization
{
    /// <summary>The Handlebars template, kept exactly as it is.</summary>
    public required string Template { get; init; }

    /// <summary>The JSON the template reads, serialized.</summary>
    public required string Data { get; init; }
}
