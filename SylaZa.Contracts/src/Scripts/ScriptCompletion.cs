namespace SylaZa.Contracts.Scripts;

/// <summary>The members to offer at the caret, and the 1-based line and column the typed name starts at.</summary>
public sealed record ScriptCompletion
{
    public required int Line { get; init; }

    public required int Column { get; init; }

    public required IReadOnlyList<ScriptMember> Members { get; init; }
}
