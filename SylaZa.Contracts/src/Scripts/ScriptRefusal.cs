namespace SylaZa.Contracts.Scripts;

/// <summary>
///     A script that refused to let its request run: the problem, the console output it made and
///     where it came from.
/// </summary>
public sealed record ScriptRefusal
{
    /// <summary>The problem the refusal was reported with.</summary>
#pragma warning disable CS8618 // 'required' members are initialized by the object initializer.
    public required ScriptProblem Problem { get; init; }
#pragma warning restore CS8618

    /// <summary>
    ///     Every <c>console.*</c> call the script made, in the order it made them; empty when it made none.
    /// </summary>
    public IReadOnlyList<ScriptConsoleLine> Console { get; init; } = [];

    /// <summary>Where the refusal came from.</summary>
    public ScriptOrigin Origin { get; init; } = ScriptOrigin.Request;
}
