namespace SylaZa.Domain.Sending;

/// <summary>
/// A place where a request takes its value from the environment, <c>{{…}}</c>
/// in the URL, the headers, or the body.
/// </summary>
/// <param name="Start">Where the placeholder stands, counting from 0.</param>
/// <param name="Length">How many characters it weighs, both brackets included.</param>
/// <param name="Name">The name of the variable to ask for.</param>
public sealed record VariablePlaceholder
{
    /// <summary>
    /// Counted from 0, so the placeholder runs from Start up to but not including Start plus
    /// Length.
    /// </summary>
    public required int Start { get; init; }
    /// <summary>
    /// Both pairs of brackets count, so {{a}} has a Length of 5.
    /// </summary>
    public required int Length { get; init; }
    public required string Name { get; init; }
}
