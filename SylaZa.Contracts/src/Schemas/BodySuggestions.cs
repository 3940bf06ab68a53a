using SylaZa.Contracts.Requests;

namespace SylaZa.Contracts.Schemas;

/// <summary>
/// The suggestions for the draft body at the position the author is typing.
/// An empty <see cref="Options"/> is the normal answer away from a
/// completion point.
/// </summary>
public sealed record BodySuggestions
{
    /// <summary>
    /// Where the suggestions apply, which is where every suggestion's edit
    /// ends.
    /// </summary>
    public required JsonPosition Start { get; init; }

    /// <summary>The candidates; empty when none fit.</summary>
    public required IReadOnlyList<BodySuggestion> Options { get; init; }
}
