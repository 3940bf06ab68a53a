namespace SylaZa.Contracts.Requests;

/// <summary>
/// Copy's suggested names, shown as greyed placeholders the editor auto-names
/// an untouched copy with. <c>First</c> is the name the copy is
/// born with; <c>Numbered</c> is the fallback once that name looks
/// wrong on its own — a folder already holds it.
/// </summary>
public sealed record CopyNames
{
    /// <summary>
    /// Set as the copy's name when it is created, before any collision with a sibling is known.
    /// </summary>
    public required string First { get; init; }

    /// <summary>
    /// Used instead of First when a folder already holds a request by that name.
    /// </summary>
    public required string Numbered { get; init; }
}
