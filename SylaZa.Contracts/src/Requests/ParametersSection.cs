namespace SylaZa.Contracts.Requests;

/// <summary>
/// What the Parameters tab shows: the URL's own path-segment parameters and two pre-request
/// settings counts. Path rows carry no enabled flag and nothing here writes back. An empty section
/// with nothing counted is the tab's whole empty state.
/// </summary>
public sealed record ParametersSection
{
    /// <summary>A section with nothing in it.</summary>
    public static readonly ParametersSection None = new()
    {
        PathRows = [],
        Counted = 0,
        Named = 0
    };

    /// <summary>
    /// Read-only rows with no enabled flag; nothing in this section writes back to the URL.
    /// </summary>
    public required IReadOnlyList<PathParameterValue> PathRows { get; init; }

    /// <summary>
    /// One of the two pre-request settings counts; zero alongside no path rows is the tab's empty
    /// state.
    /// </summary>
    public required int Counted { get; init; }

    public required int Named { get; init; }
}
