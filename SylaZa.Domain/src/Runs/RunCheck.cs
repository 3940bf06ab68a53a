namespace SylaZa.Domain.Runs;

/// <summary>
/// One assertion of one request in a run, with whether it passed.
/// </summary>
/// <param name="Name">The assertion's name.</param>
/// <param name="Passed">Whether it held.</param>
/// <param name="Message">Why it failed, or nothing when it passed.</param>
public sealed record RunCheck
{
    /// <summary>The assertion's name.</summary>
    public required string Name { get; init; }

    /// <summary>Whether it held.</summary>
    public required bool Passed { get; init; }

    /// <summary>Why it failed, or nothing when it passed.</summary>
    public string? Message { get; set; }
}
