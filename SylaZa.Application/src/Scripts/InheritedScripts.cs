using SylaZa.Contracts.Scripts;

namespace SylaZa.Application.Scripts;

/// <summary>A single script arriving at a selected collection or folder, located in that node.</summary>
internal sealed record ScopedScript
{
    /// <summary>Where the script came from.</summary>
    public required ScriptOrigin Origin { get; init; }

    /// <summary>The script's source.</summary>
    public required string Source { get; init; }
}

/// <summary>The closest pair of scripts from a selected node's ancestry.</summary>
internal sealed record InheritedScripts
{
    /// <summary>Where the scripts came from.</summary>
    public required ScriptOrigin Origin { get; init; }

    /// <summary>The pre-request script's source.</summary>
    public required string PreRequestScript { get; init; }

    /// <summary>The test script's source.</summary>
    public required string TestScript { get; init; }
}
