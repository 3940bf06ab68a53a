using SylaZa.Contracts.Cookies;

namespace SylaZa.Ui.Components.Cookies;

/// <summary>
/// One row of the cookie list: the entry together with its position <see cref="At"/>.
/// </summary>
internal sealed record CookieRow(int At, CookieEntry Cookie)
{
    /// <summary>
    /// The row's key: its position, written with the invariant culture.
    /// </summary>
    public static string KeyOf(CookieRow row) => row.At.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
