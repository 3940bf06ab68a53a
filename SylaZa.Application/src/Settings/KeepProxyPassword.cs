using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Storage;

namespace SylaZa.Application.Settings;

/// <summary>
///     Keeps a password for the configured proxy, or forgets it - which is what the network section asks once
///     it is saved.
/// </summary>
/// <param name="Password">
///     The new password - or null, to forget the one that is kept.
/// </param>
/// <remarks>
///     Entered fresh or forgotten, so it can never be read back in full, only asked whether it is there - the
///     same thing <see cref="KeepClientCertificatePasswords" /> is for certificates'.
/// </remarks>
public sealed record KeepProxyPassword(string? Password) : ICommand
{
    /// <summary>
    ///     Describes the command without the password it carries.
    /// </summary>
    /// <returns>The command's name and whether a password is kept.</returns>
    public override string ToString() => $"{nameof(KeepProxyPassword)} {{ Kept = {Password is not null} }}";
}

/// <summary>
///     Applies <see cref="KeepProxyPassword" /> to the desktop secret store and to <see cref="ProxyPassword" />.
/// </summary>
/// <remarks>
///     The proxy and its password are not saved together: the section writes them on two paths, and what
///     sending with a proxy reads for the password must say what is saved by then - or the request would be
///     sent with whatever stood before.
/// </remarks>
internal sealed class KeepProxyPasswordHandler : ICommandHandler<KeepProxyPassword>
{
    /// <summary>
    ///     Where the secrets are kept.
    /// </summary>
    private readonly ISecretStore store;

    /// <summary>
    ///     The password sending with a proxy reads for it.
    /// </summary>
    private readonly ProxyPassword password;

    /// <summary>
    ///     A handler for KeepProxyPassword.
    /// </summary>
    /// <param name="store">Where the secrets are kept.</param>
    /// <param name="password">The password sending with a proxy reads for it.</param>
    public KeepProxyPasswordHandler(ISecretStore store, ProxyPassword password)
    {
        this.store = store;
        this.password = password;
    }

    /// <summary>
    ///     Performs the command - overwriting what is there or removing it, then saying so to the proxy.
    /// </summary>
    /// <param name="command">The command to perform.</param>
    /// <param name="cancellationToken">Stops the wait.</param>
    public async Task HandleAsync(KeepProxyPassword command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);

        string? password = command.Password;

        // Null means forget; an empty string is written as it stands, and IsProxyPasswordKept then
        // reports it as not kept.
        if (password is not null)
        {
            await store.WriteAsync("settings/network/proxy-password", password, cancellationToken).ConfigureAwait(false);
        }
        else
        {
            await store.DeleteAsync("settings/network/proxy-password", cancellationToken).ConfigureAwait(false);
        }

        //Said after the save, so the next send reads the password that is now kept.
        this.password.Kept(command.Password);
    }
}
