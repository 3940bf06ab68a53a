using System.Threading;
using System.Threading.Tasks;

namespace SylaZa.Application.CommandLine
{
    /// <summary>Reads where the terminal command stands, and installs it.</summary>
    public interface ICommandLineInstaller
    {
        /// <summary>Where the command stands on this machine.</summary>
        Task<CommandLineState> ReadAsync(CancellationToken cancellationToken);

        /// <summary>Installs the command on this machine.</summary>
        Task<CommandLineInstallation> InstallAsync(CancellationToken cancellationToken);
    }

    /// <summary>How an <see cref="ICommandLineInstaller.InstallAsync"/> turned out.</summary>
    public enum CommandLineInstallOutcome
    {
        /// <summary>
        /// The command was installed on this machine.
        /// </summary>
        Installed,

        /// <summary>
        /// Installing needs rights the process doesn't hold.
        /// </summary>
        NeedsAdministrator,

        /// <summary>
        /// There is no command to install on this machine.
        /// </summary>
        Unavailable,

        /// <summary>
        /// The install was tried and didn't succeed.
        /// </summary>
        Failed,
    }
}
