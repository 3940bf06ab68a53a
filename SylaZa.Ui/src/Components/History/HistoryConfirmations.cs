using Jalronor.Sdk.Desktop.Confirmations;

namespace SylaZa.Ui.Components.History;

public static class HistoryConfirmations {
    /// <summary>
    /// The key identifies this confirmation; it may be skipped.
    /// </summary>
    public static DesktopConfirmation Clear {get;} = new() { Key = "renromex.clear-history", Skipping = DesktopConfirmationSkipping.Allowed};
}
