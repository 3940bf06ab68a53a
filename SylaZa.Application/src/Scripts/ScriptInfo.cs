using System.Globalization;

namespace SylaZa.Application.Scripts;

/// <summary>What a running script knows about the execution around it.</summary>
internal sealed record ScriptInfo
{
    /// <summary>The zero-based iteration of the run.</summary>
    public int Iteration { get; init; }

    /// <summary>How many iterations the run has; one for a single request.</summary>
    public int IterationCount { get; init; } = 1;

    /// <summary>Which request is running.</summary>
    public string RequestName { get; init; } = string.Empty;

    /// <summary>The value of one field by the name the prelude asks for, or <c>null</c> for a name it does not know.</summary>
    public string? Field(string field) => field switch
    {
        "iteration" => Iteration.ToString(CultureInfo.InvariantCulture),
        "iterationCount" => IterationCount.ToString(CultureInfo.InvariantCulture),
        "requestName" => RequestName,
        _ => null,
    };
}
