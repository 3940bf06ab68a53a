namespace SylaZa.Cli;

/// <summary>Stable process exit codes for the run subcommand.</summary>
internal static class ExitCodes
{
    /// <summary>Every step sent and its assertions and tests passed.</summary>
    public const int Passed = 0;
    /// <summary>At least one step failed to send, or an assertion or a test failed.</summary>
    public const int Failed = 1;
    /// <summary>The arguments were unusable; nothing was run.</summary>
    public const int UsageError = 2;
    /// <summary>Stopped before every step had been planned. The conventional SIGINT code.</summary>
    public const int Interrupted = 0x82;
}
