namespace SylaZa.Contracts.Scripts;

/// <summary>
///     One <c>pm.test</c> result: its name, whether it passed, the problem it reported and where
///     it came from.
/// </summary>
public sealed record ScriptTestOutcome
{
    /// <summary>The test's name, as given.</summary>
#pragma warning disable CS8618 // 'required' members are initialized by the object initializer.
    public required string Name { get; init; }
#pragma warning restore CS8618

    /// <summary>Whether the test passed.</summary>
    public required bool Passed { get; init; }

    /// <summary>The problem the test reported, or null when there was none.</summary>
    public ScriptProblem? Problem { get; init; }

    /// <summary>True when the outcome stems from an error in the script.</summary>
    public bool ScriptError { get; init; }

    /// <summary>Where the test was added — see <see cref="ScriptRefusal.Origin" />.</summary>
    public ScriptOrigin Origin { get; init; } = ScriptOrigin.Request;
}
