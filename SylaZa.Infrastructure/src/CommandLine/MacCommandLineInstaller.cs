using SylaZa.Application.CommandLine;

using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SylaZa.Infrastructure.CommandLine;

/// <summary>
/// Installs the command line interface on macOS by linking into <c>/usr/local/bin</c>.
///
/// <para>
/// Installed meaning <c>renromex</c> resolves on the PATH every macOS shell inherits — zsh's
/// default among them. Running the binary from inside the bundle is the alternative the app
/// deliberately does not present: the command would then exist on no PATH a user could reach,
/// and the UI would say it worked while the shell said
/// <c>zsh: command not found: renromex</c>.
/// </para>
/// </summary>
internal sealed class MacCommandLineInstaller : ICommandLineInstaller
{
    #region Constants (1)

    /// <summary>The folder macOS ships already on every shell's PATH.</summary>
    public const string SystemFolder = "/usr/local/bin";
    #endregion Constants

    #region Fields (2)

    /// <summary>
    /// Null when no executable folder was known; every read and install then reports unavailable.
    /// </summary>
    private readonly string? _command;
    private readonly string _folder;
    #endregion Fields

    #region Constructors (1)

    /// <summary>Creates the installer, carrying the command bundled with the app.</summary>
    /// <param name="command">
    /// The executable in the app bundle, or <see langword="null"/> when it cannot be found.
    /// Reading then reports the platform unavailable, which is the truthful state: an install
    /// with nothing to point at could only ever fail at the link.
    /// </param>
    /// <param name="folder">The folder that must hold the link — normally <see cref="SystemFolder"/>.</param>
    /// <exception cref="ArgumentException">
    /// <paramref name="folder"/> is <see langword="null"/>, empty, or white space.
    /// </exception>
    public MacCommandLineInstaller(string? command, string folder)
    {
        // Only the folder is checked, because a null command is a legitimate state and must not
        // throw.
        ArgumentException.ThrowIfNullOrWhiteSpace(folder);

        _command = command;
        _folder = folder;
    }
    #endregion Constructors

    #region Properties (1)

    /// <summary>The path the installed command answers to.</summary>
    private string Link => Path.Combine(_folder, "renromex");
    #endregion Properties

    #region Methods (7)

    /// <summary>
    /// The command's path when its file still exists in the app bundle.
    ///
    /// <para>
    /// Another app with its own bundled command may own a link at the same well-known path;
    /// the state then reports not installed here, and installing relinks it to this app —
    /// which is the remedy, not a conflict to preserve.
    /// </para>
    /// </summary>
    private string? Carried()
    {
        // The file is checked on every call, so a bundle that is moved or deleted after
        // construction reports unavailable rather than installed.
        string? command = _command;
        return command is not null && File.Exists(command) ? command : null;
    }

    /// <summary>Whether the link points at the bundled command, so the PATH reaches this exact file.</summary>
    private bool PointsAt(string command) =>
        string.Equals(new FileInfo(Link).LinkTarget, command, StringComparison.Ordinal);

    /// <summary>
    /// The single command that completes the install from a terminal the platform already trusts.
    ///
    /// <para>
    /// Built from the same verified parts the UI displays — the folder probed and the command
    /// file's verified path — with the folder made beforehand when it does not exist.
    /// </para>
    /// </summary>
    private string AdministratorCommand(string command)
    {
        // -f lets ln replace an existing link at the path, matching what Install does when it has
        // the access itself.
        string link = $"sudo ln -sf {Quoted(command)} {Quoted(Link)}";

        // The folder is created first only when it is missing, so the usual case stays a single
        // ln.
        return Directory.Exists(_folder) ? link : $"sudo mkdir -p {Quoted(_folder)} && {link}";
    }

    /// <summary>
    /// Shell-quotes the text unless it is complete as written.
    ///
    /// <para>
    /// Whitespace, quotes, and shell metacharacters all mean something to a shell, and macOS
    /// account names may carry blanks — the path built under a user's home is beneath their
    /// name, so a blank there must stay one argument rather than reaching <c>ln</c> as two.
    /// </para>
    /// </summary>
    private static string Quoted(string text)
    {
        // Only letters, digits and - . / _ pass unquoted; an empty string also passes, because All
        // is true on no characters.
        bool safe = text.All(character => (char.IsAsciiLetterOrDigit(character)
            || character is '-' or '.' or '/' or '_')
        );

        // Inside single quotes nothing is special except the quote itself, which becomes '\''
        // (close, escaped quote, reopen): it's becomes 'it'\''s'.
        return safe ? text : $"'{text.Replace("'", @"'\''", StringComparison.Ordinal)}'";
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

                // Installed only when the link resolves to exactly this file; a link to another
                // bundle reads as not installed.
                return new CommandLineState()
                {
                    CommandPath = command,
                    Installed = PointsAt(command)
                };
            },
            cancellationToken
        );

    /// <summary>
    /// Links the command, or reports without disturbing what the link already is.
    ///
    /// <para>
    /// A link already pointing at this app's file is the installed state and costs nothing to
    /// repeat. Any other link is replaced — that is how the command reaches a bundle this app
    /// replaced. A path that is neither is never removed: a locally installed copy of the tool
    /// may own it.
    /// </para>
    /// </summary>
    /// <param name="cancellationToken">The token observed before starting.</param>
    /// <returns>The resulting state.</returns>
    public Task<CommandLineInstallation> InstallAsync(CancellationToken cancellationToken) =>
        Task.Run(Install, cancellationToken);

    /// <summary>The blocking install, so the results are readable without a task.</summary>
    /// <returns>The result, carrying the manual command when access was refused.</returns>
    private CommandLineInstallation Install()
    {
        // Both checks run before any change, so a repeat install touches nothing on disk.
        if (Carried() is not string command)
            return CommandLineInstallation.Unavailable;

        // The comparison is ordinal and on the stored link text, so a link written with a
        // different spelling of the same path is relinked.
        if (PointsAt(command))
            return CommandLineInstallation.Installed;

        try
        {
            FileInfo link = new(Link);

            // LinkTarget is non-null only for a link, and even a dangling one, whose Exists is
            // false, is removed here.
            if (link.LinkTarget is not null)
                link.Delete();

            // Something that is no link sits at the path and may be the user's own copy of the
            // tool — it is reported as a failure, never removed without the user asking.
            else if (link.Exists)
                return CommandLineInstallation.Failed;

            // The old link must be gone first, because CreateSymbolicLink fails on an existing
            // path.
            File.CreateSymbolicLink(Link, command);

            return CommandLineInstallation.Installed;
        }
        catch (Exception failure) when
        (
            failure is UnauthorizedAccessException or IOException
        )
        {
            // Refused access or an IO failure on the protected folder returns the sudo command for
            // the user to run, built from the same link and folder.
            return CommandLineInstallation.ByAnAdministrator(AdministratorCommand(command));
        }
    }
    #endregion Methods
}
