using SylaZa.Application.CommandLine;

using System;
using System.IO;

namespace SylaZa.Infrastructure.CommandLine;

/// <summary>
/// Assembles the installer for the machine the app is running on.
///
/// <para>
/// The command travels beside the executable in every distribution — the per-user installer
/// puts it there, and the system-wide package carries it next to the app bundle — so the
/// installer is worked out from the executable rather than configured. macOS falls back to a
/// plain <see cref="MacCommandLineInstaller"/> when the executable cannot be found, which can
/// only leave the state reporting unavailable: an installer that cannot see the command has
/// nothing it could safely link.
/// </para>
/// </summary>
internal static class CommandLineInstallers
{
    #region Constants (2)

    /// <summary>The command's file name, without the Windows-only extension.</summary>
    /// <remarks>
    /// A constant rather than the literal anywhere a platform is chosen, so the two names
    /// cannot drift apart and the selection stays checkable on a machine of either kind.
    /// </remarks>
    public const string CommandName = "renromex";

    /// <summary>The Windows-only file name the command carries wherever the platform asks for it.</summary>
    public const string WindowsCommandName = "renromex.exe";
    #endregion Constants

    #region Methods (2)

    /// <summary>Creates the installer for this platform, carrying the command this app ships.</summary>
    /// <returns>An installer that can report and change whether the command is installed.</returns>
    public static ICommandLineInstaller OfThisMachine()
    {
        // ProcessPath can be null, and so can the folder of a root path; either way the command is
        // then passed on as null and the installer reports unavailable instead of throwing at
        // startup.
        string? folder = Path.GetDirectoryName(Environment.ProcessPath);

        // Windows is tested first and takes the file name with the extension; every other platform
        // uses the bare name.
        if (OperatingSystem.IsWindows())
            return new WindowsCommandLineInstaller
            (
                command: Beside(folder, WindowsCommandName),
                exists: File.Exists,
                path: new UserEnvironmentPath()
            );

        // Neither Windows nor macOS: the installer is still constructed, without a command,
        // so it reports the platform unavailable rather than failing at application startup.
        if (!OperatingSystem.IsMacOS() && !OperatingSystem.IsMacCatalyst())
            return new MacCommandLineInstaller(command: null, folder: MacCommandLineInstaller.SystemFolder);

        // Only macOS and Mac Catalyst reach here, with the bundled command looked up beside the
        // executable and linked into the system folder.
        return new MacCommandLineInstaller
        (
            command: Beside(folder, CommandName),
            folder: MacCommandLineInstaller.SystemFolder
        );
    }

    /// <summary>
    /// The named file beside the executable, or <see langword="null"/> with no executable.
    /// </summary>
    /// <param name="folder">The executable's folder, which may be unknown.</param>
    /// <param name="name">The file name to carry.</param>
    private static string? Beside(string? folder, string name) =>
        folder is null ? null : Path.Combine(folder, name);
    #endregion Methods
}
