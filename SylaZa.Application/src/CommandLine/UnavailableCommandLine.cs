namespace SylaZa.Application.CommandLine;

/// <summary>
/// The command-line installer to use where no executable can be built and no directory to put
/// it in found.
/// </summary>
/// <remarks>
/// Reading the state of nothing says so rather than guessing that nothing is installed, and
/// installing nothing says so rather than pretending it succeeded.
/// </remarks>
internal sealed class UnavailableCommandLine : ICommandLineInstaller
{
    /// <inheritdoc />
    public Task<CommandLineState> ReadAsync(CancellationToken cancellationToken)
        => Task.FromResult(CommandLineState.Unavailable);

    /// <inheritdoc />
    public Task<CommandLineInstallation> InstallAsync(CancellationToken cancellationToken)
        => Task.FromResult(CommandLineInstallation.Unavailable);
}
