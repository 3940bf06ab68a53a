namespace SylaZa.Application.Settings;

/// <summary>
///     The reopening choice as this build keeps it, in a section of its own rather than the general section
///     it came from.
/// </summary>
/// <remarks>
///     Where this holds a choice, an earlier build's general section is no longer consulted.
/// </remarks>
internal sealed record ReopeningWritten
{
    /// <summary>
    ///     Whether the collections worked in last time open again - null, while no choice is written.
    /// </summary>
    public bool? AtStart { get; init; }
}
