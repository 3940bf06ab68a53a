using SylaZa.Domain.Scripts;

namespace SylaZa.Application.Scripts;

/// <summary>Thresholds a script is held to while it runs.</summary>
public sealed record ScriptLimits
{
    /// <summary>The most the run as a whole is allowed to take.</summary>
    public required TimeSpan Duration { get; init; }

    /// <summary>The most the <c>send</c> calls together are allowed to take.</summary>
    public TimeSpan SendingDuration { get; init; } = ScriptRules.MaximumSendingDuration;

    /// <summary>The most requests a script is allowed to send.</summary>
    public int Sends { get; init; } = ScriptRules.MaximumSends;

    /// <summary>The most the script is allowed to have allocated, in bytes.</summary>
    public required long MemoryBytes { get; init; }

    /// <summary>The memory set aside for the library text, in bytes.</summary>
    public long LibraryMemoryBytes { get; init; }

    /// <summary>The deepest the call stack may get before a script is refused.</summary>
    public required int Recursion { get; init; }

    /// <summary>The most time one <c>RegExp</c> match is allowed.</summary>
    public TimeSpan RegexDuration { get; init; } = TimeSpan.FromSeconds(1);

    /// <summary>The longest an array or buffer is allowed to be made.</summary>
    public required uint ArrayLength { get; init; }

    /// <summary>The limits a script runs under unless told otherwise.</summary>
    public static ScriptLimits Default { get; } = new()
    {
        Duration = ScriptRules.MaximumDuration,
        MemoryBytes = ScriptRules.MaximumMemoryBytes,
        LibraryMemoryBytes = ScriptRules.MaximumLibraryMemoryBytes,
        Recursion = ScriptRules.MaximumRecursion,
        ArrayLength = 1_000_000,
        SendingDuration = ScriptRules.MaximumSendingDuration,
        Sends = ScriptRules.MaximumSends,
    };
}
