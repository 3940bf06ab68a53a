// Stand-in for the maker's desktop UI kit (Jalronor.Sdk.Desktop.Ui): written from its callers in SylaZa.Ui.
namespace Jalronor.Sdk.Desktop.Ui.Components.Confirmations;

/// <summary>What unsaved changes stand in the way of.</summary>
public enum UnsavedChangesAction
{
    /// <summary>Closing tabs.</summary>
    Close,

    /// <summary>Leaving what is open for something else.</summary>
    Leave,

    /// <summary>Going on to the next step.</summary>
    Continue,

    /// <summary>Quitting the app.</summary>
    Quit,

    /// <summary>Signing out.</summary>
    SignOut,
}
