namespace SylaZa.Contracts.Requests;

/// <summary>
/// How the reader settled the body's JSON — the syntax error and whether the body still formats.
/// An error and a clean format are not opposites, so both come back and the editor decides what to show.
/// </summary>
public sealed record JsonBodyReading
{
    /// <summary>
    /// The screen's value when the reader refuses the tab outright or reads a body that is not a
    /// draft — no syntax error, never a format.
    /// </summary>
    public static readonly JsonBodyReading Blank = new() { Error = null, CanFormat = false };

    /// <summary>
    /// Null when the body parses; otherwise where the reader stopped. Says nothing about
    /// formatting, which CanFormat carries separately.
    /// </summary>
    public required JsonPosition? Error { get; init; }

    /// <summary>
    /// Can be true or false alongside an error, so callers check both rather than inferring one
    /// from the other.
    /// </summary>
    public required bool CanFormat { get; init; }
}
