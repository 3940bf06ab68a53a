using Jalronor.Sdk.Ui.Components.Trees;

namespace SylaZa.Ui.Components.Runs;

/// <summary>One iteration's request matrix, reused while its report's requests are unchanged.</summary>
public sealed record RunRequestsLayout
{
    public required TreeRows Rows { get; init; }

    public required int Requests { get; init; }

    /// <summary>The requests contributing - every one until the checks are cleared.</summary>
    public required int Checked { get; init; }

    /// <summary>
    /// Empty in the starting value, so nothing is excluded before a first build.
    /// </summary>
    public required IReadOnlySet<Guid> LeftOut { get; init; }

    /// <summary>The cache's starting value - so a report with no requests never builds its matrix at all.</summary>
    public static RunRequestsLayout Empty { get; } = new()
    {
        Rows = TreeRows.Empty,
        Requests = 0,
        Checked = 0,
        LeftOut = new HashSet<Guid>(),
    };
}
