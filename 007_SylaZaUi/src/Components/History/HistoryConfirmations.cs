using Jalronor.Sdk.Desktop.Confirmations;

namespace SylaZa.Ui.Components.History;

public static class HistoryConfirmations {
    /// <summary>
    /// The key identifies this confirmation; skipping it lasts only for the current session.
    /// </summary>
    public static DesktopConfirmation Clear {get;} = new() { Key = "renromex.clear-history", Skipping = DesktopConfirmationSkipping.ThisSession};
}
