namespace SylaZa.Contracts.Requests;

/// <summary>
/// The headers section as the editor left it. Counted and Named are two
/// separate numbers. Replaced is parallel to the request's authored headers
/// rather than a row per header.
/// </summary>
public sealed record HeadersSection
{
    /// <summary>
    /// Shared empty section: no rows counted or named, nothing replaced, auth left inherited.
    /// </summary>
    public static readonly HeadersSection None = new()
    {
        Counted = 0,
        Named = 0,
        Replaced = [],
        AuthOverridden = false,
    };

    public required int Counted { get; init; }

    /// <summary>
    /// Kept apart from Counted, so the two can differ.
    /// </summary>
    public required int Named { get; init; }

    /// <summary>
    /// Parallel to the request's authored headers, in order.
    /// </summary>
    public required IReadOnlyList<bool> Replaced { get; init; }

    public required bool AuthOverridden { get; init; }
}
