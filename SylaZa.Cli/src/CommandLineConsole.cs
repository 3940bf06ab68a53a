namespace SylaZa.Cli;

/// <summary>The command line's texts, its results, and whether those carry colour.</summary>
internal sealed record CommandLineConsole {
    /// <summary>
    /// Results go here. Errors and help go to Error.
    /// </summary>
    public required TextWriter Output { get; init; }

    public required TextWriter Error { get; init; }

    /// <summary>Whether the output is coloured.</summary>
    public bool Color { get; init; }
}
