using SylaZa.Contracts.Cookies;

namespace SylaZa.Ui.Components.Responses;

#region ReceivedCookieRow
/// <summary>
/// A received cookie bound to its position in the response.
/// </summary>
/// <param name="At">
/// The zero-based position within the response's cookies.
/// </param>
/// <param name="Cookie">
/// The received entry.
/// </param>
internal sealed record ReceivedCookieRow(int At, CookieEntry Cookie);
#endregion
