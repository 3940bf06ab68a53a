using System.Net;
using SylaZa.Domain.Settings;

namespace SylaZa.Infrastructure.Http;

/// <summary>
/// The proxy the user set by hand, with its resolved address and password.
/// Every destination goes through the same address unless the settings bypass its host.
/// </summary>
internal sealed class ManualProxy(ProxySettings settings, Uri address, string password) : IWebProxy
{
    /// <summary>
    /// The credential is offered only when a user name is set; a missing password becomes an empty
    /// one.
    /// </summary>
    public ICredentials? Credentials { get; set; } =
        settings.User.Length > 0
            ? new NetworkCredential(settings.User, password ?? string.Empty)
            : null;

    public Uri GetProxy(Uri destination) => address;

    /// <summary>
    /// Matches on the IDN host, so an internationalised name is compared in its ASCII form.
    /// </summary>
    public bool IsBypassed(Uri host)
    {
        ArgumentNullException.ThrowIfNull(host);
        return settings.Bypasses(host.IdnHost);
    }
}
