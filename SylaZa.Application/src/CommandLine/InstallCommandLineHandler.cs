using Jalronor.Sdk.Application.Handlers;

namespace SylaZa.Application.CommandLine;

/// <summary>
/// Handles <see cref="InstallCommandLine"/> by installing the command-line entry point
/// through an <see cref="ICommandLineInstaller"/>.
/// </summary>
internal sealed class InstallCommandLineHandler : ICommandHandler<InstallCommandLine, CommandLineInstallation>
{
    private readonly ICommandLineInstaller _installer;

    /// <summary>
    /// Initializes a new instance of the <see cref="InstallCommandLineHandler"/> class.
    /// </summary>
    /// <param name="installer">The probe and installer of the command-line entry point to use.</param>
    public InstallCommandLineHandler(ICommandLineInstaller installer)
    {
        // The installer is stored without a null check, so a missing one only shows up when a
        // command is handled, as a null reference there.
        _installer = installer;
    }

    /// <inheritdoc />
    public Task<CommandLineInstallation> HandleAsync(InstallCommandLine command, CancellationToken cancellationToken)
        => _installer.InstallAsync(cancellationToken);
}
