using SylaZa.Application.Sending;
using SylaZa.Domain.Settings;
using Jalronor.Sdk.Desktop.Settings;

namespace SylaZa.Application.Settings;

/// <summary>
///     Supplies <see cref="SendOptions" /> built over the network settings: validation, the proxy and its
///     password, redirection, the client certificates, the certificate authorities and the stored body size.
/// </summary>
internal sealed class NetworkSendOptions : ISendOptionsSource
{
    /// <summary>
    ///     The options the send uses otherwise.
    /// </summary>
    private readonly SendOptions _options;

    /// <summary>
    ///     The network settings the send is adjusted by.
    /// </summary>
    private readonly DesktopSettingsSectionState<NetworkSettings> _network;

    /// <summary>
    ///     The proxy's password.
    /// </summary>
    private readonly ProxyPassword _password;

    /// <summary>
    ///     A source over the options a send uses today and the network settings they are adjusted by.
    /// </summary>
    /// <param name="options">The options the send uses today - they stand for the rest.</param>
    /// <param name="network">The network settings the send is adjusted by.</param>
    /// <param name="password">The proxy's password, where sending with a proxy reads it.</param>
    public NetworkSendOptions(SendOptions options, DesktopSettingsSectionState<NetworkSettings> network, ProxyPassword password)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(network);
        ArgumentNullException.ThrowIfNull(password);

        _options = options;
        _network = network;
        _password = password;
    }

    /// <summary>
    ///     Sets the network settings over <see cref="SendOptions" /> to give the values to send with.
    /// </summary>
    /// <param name="cancellationToken">Stops the wait where the proxy's password is asked for.</param>
    /// <returns>The values to send with.</returns>
    public async ValueTask<SendOptions> CurrentAsync(CancellationToken cancellationToken)
    {
        // One snapshot of the settings, so every field below comes from the same state even if
        // they change during the password wait.
        NetworkSettings network = _network.Current;

        //A password is only asked for where a configured proxy has a user name.
        string? password = network.Proxy is { Mode: ProxyMode.Manual, User.Length: > 0 }
                                   ? await _password.ReadAsync(cancellationToken).ConfigureAwait(false)
                                   : null;

        // Only the network fields are replaced; every other option keeps the value the injected
        // options carry.
        return _options with
               {
                       ValidateCertificates = network.ValidateCertificates,
                       Proxy = network.Proxy,
                       ProxyPassword = password,
                       FollowRedirects = network.FollowRedirects,
                       MaximumRedirects = network.MaximumRedirects,
                       ClientCertificates = network.ClientCertificates,
                       Authorities = network.Authorities,
                       MaximumStoredBodyBytes = network.MaximumStoredBodyBytes
               };
    }
}
