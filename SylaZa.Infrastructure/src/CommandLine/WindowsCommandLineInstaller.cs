using SylaZa.Application.CommandLine;

using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SylaZa.Infrastructure.CommandLine;

/// <summary>
/// Installs the command line interface on Windows by adding its folder to the user's PATH.
///
/// <para>
/// On the PATH is what makes the command — a small executable next to the app's own —
/// resolve by name in a terminal, without an administrator. Checking before appending keeps
/// the step idempotent.
/// </para>
/// </summary>
internal sealed class WindowsCommandLineInstaller : ICommandLineInstaller
{
    #region Fields (3)

    /// <summary>
    /// Null when no executable folder was known; every read and install then reports unavailable.
    /// </summary>
    private readonly string? _command;
    /// <summary>
    /// Presence goes through a delegate so the installer can be driven without a real file.
    /// </summary>
    private readonly Func<string, bool> _exists;
    private readonly IUserPathVariable _path;
    #endregion Fields

    #region Constructors (1)

    /// <summary>Creates the installer.</summary>
    /// <param name="command">
    /// The command carried beside the executable, or <see langword="null"/> when it could not
    /// be found — the installer then reports the platform unavailable, which is the truth
    /// rather than a failure.
    /// </param>
    /// <param name="exists">The seam the carried executable's presence is checked through.</param>
    /// <param name="path">The path variable the command installs into.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="exists"/> or <paramref name="path"/> is <see langword="null"/>.
    /// </exception>
    public WindowsCommandLineInstaller(string? command, Func<string, bool> exists,
        IUserPathVariable path)
    {
        // The command may be null, but the two collaborators may not.
        ArgumentNullException.ThrowIfNull(exists);
        ArgumentNullException.ThrowIfNull(path);

        _command = command;
        _exists = exists;
        _path = path;
    }
    #endregion Constructors

    #region Methods (7)

    /// <summary>
    /// The command's path when its file still exists, beside this executable.
    ///
    /// <para>
    /// A registered path whose file is gone is not reported as installed.
    /// </para>
    /// </summary>
    private string? Carried()
    {
        // A PATH entry for a folder whose command was deleted therefore reads as unavailable, not
        // installed.
        string? command = _command;
        return command is not null && _exists(command) ? command : null;
    }

    /// <summary>Whether the folder is named among the user's PATH entries.</summary>
    private bool IsOnThePath(string folder)
    {
        UserPath? path = _path.Read();

        // Entries are trimmed and split on ';' with blanks dropped. Expandable entries are
        // expanded before comparing, so %LOCALAPPDATA%\Renromex matches the absolute folder. The
        // comparison ignores case and a trailing separator, as Windows paths do.
        return path is not null && path.Value.Split(';', StringSplitOptions.TrimEntries
            | StringSplitOptions.RemoveEmptyEntries
        ).Select(entry => path.Expandable ? Environment.ExpandEnvironmentVariables(entry) : entry)
        .Any(entry => string.Equals(Trimmed(entry), Trimmed(folder), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Reads whether the command line interface is installed.</summary>
    /// <param name="cancellationToken">The token observed before starting.</param>
    /// <returns>The current state.</returns>
    public Task<CommandLineState> ReadAsync(CancellationToken cancellationToken) =>
        Task.Run
        (
            () =>
            {
                // A missing command is reported as unavailable, not as not installed, because no
                // install could succeed.
                if (Carried() is not string command)
                    return CommandLineState.Unavailable;

                // Installed means only that the folder appears on the stored user PATH; it says
                // nothing about terminals already open.
                return new CommandLineState()
                {
                    CommandPath = command,
                    Installed = IsOnThePath(FolderOf(command))
                };
            },
            cancellationToken
        );

    /// <summary>
    /// Adds the folder to the PATH, or reports without writing when it is already there.
    ///
    /// <para>
    /// After a successful write the environment broadcast happens inside the seam — a
    /// terminal that listens picks the command up without a restart, and one that does not
    /// still inherits it from Explorer afterwards.
    /// </para>
    /// </summary>
    /// <param name="cancellationToken">The token observed before starting.</param>
    /// <returns>The resulting state.</returns>
    public Task<CommandLineInstallation> InstallAsync(CancellationToken cancellationToken) =>
        Task.Run(Install, cancellationToken);

    /// <summary>The blocking install, so the three outcomes are readable without a task.</summary>
    /// <returns>The result a caller can read.</returns>
    private CommandLineInstallation Install()
    {
        // A missing command returns before the registry is touched at all.
        if (Carried() is not string command)
            return CommandLineInstallation.Unavailable;

        // The registry holds folders, not files, so the command's folder is what is matched and
        // appended.
        string folder = FolderOf(command);

        // An existing entry returns without writing, which keeps the PATH free of duplicates
        // across repeated installs.
        if (IsOnThePath(folder))
            return CommandLineInstallation.Installed;

        try
        {
            // Read again just before writing; the seam keeps the value's kind so entries
            // carrying environment variables still expand the way Windows itself resolves them.
            UserPath? current = _path.Read();
            // Trailing semicolons are dropped so appending adds one separator: "C:\a;" plus C:\b
            // becomes "C:\a;C:\b".
            string existing = (current?.Value ?? string.Empty).TrimEnd(';');

            // With no existing value the folder alone is written, with no leading separator.
            _path.Write(new()
            {
                Value = existing.Length is 0 ? folder : $"{existing};{folder}",
                Expandable = current?.Expandable ?? true
            });

            // With no PATH read, the write defaults to expandable, the kind Windows uses for the
            // user PATH.
            return CommandLineInstallation.Installed;
        }
        catch (Exception failure) when
        (
            failure is UnauthorizedAccessException or System.Security.SecurityException
                or IOException
        )
        {
            // Registry refusals and IO errors become a plain failure; no administrator command
            // exists for the per-user hive.
            return CommandLineInstallation.Failed;
        }
    }

    /// <summary>The folder holding the named file.</summary>
    private static string FolderOf(string file) =>
        file[..Math.Max(file.LastIndexOfAny([ '\\', '/' ]), 0)];

    /// <summary>The folder without a trailing separator, so spellings compare alike.</summary>
    private static string Trimmed(string folder) => folder.TrimEnd('\\', '/');
    #endregion Methods
}
