using Microsoft.Win32;

using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace SylaZa.Infrastructure.CommandLine;

/// <summary>
/// The Windows installer's PATH variable, held in the per-user environment registry hive.
///
/// <para>
/// Holding the folder there is what puts the command on the PATH a new terminal starts with,
/// without an administrator and without touching the machine for anyone else.
/// </para>
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class UserEnvironmentPath : IUserPathVariable
{
    #region Constants (1)

    /// <summary>The environment-variable registry key under the current user.</summary>
    private const string Key = "Environment";
    #endregion Constants

    #region Fields (2)

    /// <summary>The window handle that sends the message to every top-level window.</summary>
    private static readonly nint Broadcast = new(0xFFFF);

    /// <summary>The PATH value's key within the environment key.</summary>
    private const string Name = "Path";
    #endregion Fields

    #region Methods (5)

    #region Constants (3)

    /// <summary>
    /// Done after waiting no longer than this, so a hung listener cannot hang the install.
    /// </summary>
    private const uint Wait = 5000;

    /// <summary>Abandon a listener that does not answer within the wait.</summary>
    private const uint AbortIfHung = 0x0002;

    /// <summary>The message Windows sends when the environment changes.</summary>
    private const uint SettingChange = 0x001A;
    #endregion Constants

    #region Imports (1)

    /// <summary>Reads the raw PATH value under the current user, or <see langword="null"/> when absent.</summary>
    public UserPath? Read()
    {
        using RegistryKey? key = Registry.CurrentUser.OpenSubKey(Key);

        // `GetValue` returns a REG_EXPAND_SZ value with its environment variables already
        // substituted, which would store `%APPDATA%` back as an absolute path the moment a
        // folder is appended — so the value is always asked for unexpanded, and the kind is
        // carried alongside it, because rewriting a REG_EXPAND_SZ PATH as REG_SZ would change
        // how Windows itself resolves the entries around it.
        string? value = key?.GetValue(Name, defaultValue: null,
            options: RegistryValueOptions.DoNotExpandEnvironmentNames
        ) as string;

        // A missing key or a missing value both read as no PATH, and the installer then writes a
        // fresh one.
        if (value is null)
            return null;

        // The key is non-null here because a value was read from it.
        return new()
        {
            Value = value,
            Expandable = key!.GetValueKind(Name) == RegistryValueKind.ExpandString
        };
    }

    /// <summary>
    /// Writes the PATH value, broadcasting that the environment changed so terminals that
    /// start afterwards inherit it and the ones already open do not.
    /// </summary>
    /// <param name="path">The value to write, kind preserved.</param>
    public void Write(UserPath path)
    {
        // The value kind is written back as read, so an expandable PATH stays REG_EXPAND_SZ and
        // %VAR% entries keep resolving.
        ArgumentNullException.ThrowIfNull(path);

        // CreateSubKey opens the key for writing and makes it when absent, so a user with no
        // Environment key still gets a PATH.
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key)!)

            key.SetValue(Name, path.Value,
                valueKind: path.Expandable ? RegistryValueKind.ExpandString : RegistryValueKind.String
            );

        // Fire and forget: the PATH is already written, so a broadcast that times out leaves
        // the install correct — it only delays the change reaching shells that listen for it.
        SendMessageTimeout(Broadcast, SettingChange, 0, Key, AbortIfHung,
            Wait, out _);
    }
    #endregion Imports

    /// <summary>
    /// The lParam names the changed section, "Environment", which listeners such as Explorer check
    /// before reloading variables.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SendMessageTimeoutW", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern nint SendMessageTimeout
    (
        nint window,
        uint message,
        nint wParam,
        string lParam,
        uint flags,
        uint timeout,
        out nint result
    );
    #endregion Methods
}
