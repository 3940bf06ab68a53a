namespace SylaZa.Ui.Components.Responses;

#region ReceivedHeaderRow
/// <summary>
/// A received response header bound to its position in the response.
/// </summary>
/// <param name="At">
/// The zero-based position within the response's raw headers.
/// </param>
/// <param name="Name">
/// The response header name, as received.
/// </param>
/// <param name="Value">
/// The response header value, as received.
/// </param>
internal sealed record ReceivedHeaderRow(int At, string Name, string Value);
#endregion
