namespace SylaZa.Domain.Scripts;

using SylaZa.Domain.Sending;

/// <summary>
/// The facts of Tests and pre-request scripts that the web interface and the
/// console runtime must agree on.
/// </summary>
public static class ScriptRules
{
    /// <summary>How many console lines a run keeps of one request.</summary>
    public const int MaximumConsoleLines = 1000;

    /// <summary>How many Tests one request may hold.</summary>
    public const int MaximumTests = 1000;

    /// <summary>How much a test scope may hold, in Mebibytes.</summary>
    public const int MaximumMemoryMegabytes = 64;

    /// <summary>How much a test scope may hold, in Bytes.</summary>
    public const long MaximumMemoryBytes = MaximumMemoryMegabytes * 1024L * 1024L;

    /// <summary>How much memory a test scope may hold once the library is loaded, in Mebibytes.</summary>
    public const int MaximumLibraryMemoryMegabytes = 256;

    /// <summary>How much memory a test scope may hold once the library is loaded, in Bytes.</summary>
    public const long MaximumLibraryMemoryBytes = MaximumLibraryMemoryMegabytes * 1024L * 1024L;

    /// <summary>How many stack frames a script may hold.</summary>
    public const int MaximumRecursion = 256;

    /// <summary>How long a request's scripts may take, together, in Seconds.</summary>
    public const int MaximumSeconds = 5;

    /// <summary>How long a Sends script's request may take, in Seconds.</summary>
    public const int MaximumSendingSeconds = 60;

    /// <summary>The longest a request's scripts may run.</summary>
    public static TimeSpan MaximumDuration { get; } = TimeSpan.FromSeconds(MaximumSeconds);

    /// <summary>The longest a Sends script may run.</summary>
    public static TimeSpan MaximumSendingDuration { get; } = TimeSpan.FromSeconds(MaximumSendingSeconds);

    /// <summary>How many sends a Sends script may make, counting its children.</summary>
    public const int MaximumSends = 20;

    /// <summary>How deep a Sends script's sends may call one another.</summary>
    public const int MaximumChainDepth = 3;

    /// <summary>How much of a request's body a console line or a visualization may keep.</summary>
    public const int MaximumSentBodyBytes = 10 * 1024 * 1024;

    /// <summary>How much of a sent body a Sends script may keep as a text, in Bytes.</summary>
    public const int MaximumShownSentBody = 64 * 1024;

    /// <summary>How much of a response a console line or a visualization may show.</summary>
    public const int MaximumVisualizationMegabytes = 5;

    /// <summary>How much of a response a console line or a visualization may show, in Bytes.</summary>
    public const int MaximumVisualizationBytes = MaximumVisualizationMegabytes * 1024 * 1024;

    /// <summary><paramref name="text"/> with every form of the secrets hidden.</summary>
    /// <param name="text">The text a script wrote.</param>
    /// <param name="secrets">The values a script may not leak.</param>
    public static string Hidden(string text, IEnumerable<string> secrets)
    {
        // A null text or null list throws here rather than passing nothing through unhidden.
        ArgumentNullException.ThrowIfNull(text);
        // An empty list of secrets is allowed and hides nothing.
        ArgumentNullException.ThrowIfNull(secrets);
        // Every form of every secret is gathered first, so each one is hidden by the same pass
        // over the text.
        return KeptResponse.Hidden(text, KeptResponse.Forms(secrets));
    }
}
