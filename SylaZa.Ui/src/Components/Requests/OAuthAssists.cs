using Jalronor.Sdk.Desktop.OAuth.Tokens;
using SylaZa.Contracts.Requests;

namespace SylaZa.Ui.Components.Requests;

/// <summary>
/// The screen's two ways of moving tokens: reading what Desktop stored, and
/// asking the Application's exchanger. Both belong to Application; the
/// threading cost of driving them belongs to the screen.
/// </summary>
public sealed record OAuthAssists
{
    /// <summary>
    /// The token client's stored slot.
    /// </summary>
    public required Func<CancellationToken, Task<OAuthTokenSlot>> Slot { get; init; }

    /// <summary>
    /// Resolves a token for the given draft.
    /// </summary>
    public required Func<AuthDraft, CancellationToken, Task<OAuthClientAnswer>> Resolve { get; init; }
}
