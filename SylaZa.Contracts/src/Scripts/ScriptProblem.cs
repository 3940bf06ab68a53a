namespace SylaZa.Contracts.Scripts;

/// <summary>
///     One problem a script run reported, with its kind, its message and, where known, where it is
///     and what it concerns.
/// </summary>
public sealed record ScriptProblem
{
    /// <summary>What kind of problem the script reports.</summary>
#pragma warning disable CS8618 // 'required' members are initialized by the object initializer.
    public required ScriptProblemKind Kind { get; init; }
#pragma warning restore CS8618

    /// <summary>The problem in words, suitable for the UI; empty when none was given.</summary>
    public string Message { get; init; } = string.Empty;

    /// <summary>The line of the script the problem is at, or null when it is not at a place in the script.</summary>
    public int? Line { get; init; }

    /// <summary>The platform feature the problem names, or null when it names none.</summary>
    public string? Feature { get; init; }

    /// <summary>Which change to the request was refused, or null when the problem is not a refusal.</summary>
    public ScriptChangeRefusal? Refusal { get; init; }

    /// <summary>What the refused change concerned, or null when there is nothing to name.</summary>
    public string? Subject { get; init; }
}
