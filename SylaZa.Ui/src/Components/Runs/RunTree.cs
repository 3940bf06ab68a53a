using Jalronor.Sdk.Ui.Components.Trees;

namespace SylaZa.Ui.Components.Runs;

/// <summary>Every iteration of a report and the steps under it - flattened for the tree, reused while the
/// report has neither changed nor repainted.</summary>
public sealed record RunTree
{
    /// <summary>
    /// Rows of every branch laid out so far, not only those of the latest batch.
    /// </summary>
    public required TreeRows Rows { get; init; }

    /// <summary>
    /// Equals the layout's Laid, the total steps consumed when this tree was built.
    /// </summary>
    public required int Steps { get; init; }

    /// <summary>The cache's starting value - so a run that never reports a step is never rebuilt.</summary>
    public static RunTree Empty { get; } = new() { Rows = TreeRows.Empty, Steps = 0 };
}
