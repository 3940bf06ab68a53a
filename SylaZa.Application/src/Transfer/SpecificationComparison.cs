using SylaZa.Contracts.Transfer;

namespace SylaZa.Application.Transfer;

/// <summary>
/// What reading a published specification means for one already on this machine: which of
/// its requests the specification adds, which it changes, and which it no longer holds.
/// </summary>
public sealed record SpecificationComparison
{
    /// <summary>
    /// Says whether the comparison could be made; when a refusal is present the three lists stay
    /// empty.
    /// </summary>
    public required SpecificationComparisonOutcome Outcome { get; init; }

    /// <summary>What the specification is, taken from what it said about itself; absent when it said nothing.</summary>
    public SpecificationSourceSummary? Source { get; init; }

    /// <summary>Present when the response could not be understood at all; the comparison that goes with it is empty.</summary>
    public ImportSourceRefusal? Refusal { get; init; }

    /// <summary>
    /// Each list starts empty, so a comparison that finds nothing still gives empty lists rather
    /// than null.
    /// </summary>
    public IReadOnlyList<SpecificationChange> Added { get; init; } = [];
    public IReadOnlyList<SpecificationChange> Changed { get; init; } = [];
    public IReadOnlyList<SpecificationChange> Removed { get; init; } = [];

    /// <summary>
    /// The whole collection read, so the client can keep it or take it up for review itself.
    /// </summary>
    public ImportedCollection? Read { get; init; }
}
