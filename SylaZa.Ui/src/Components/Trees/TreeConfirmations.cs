using Jalronor.Sdk.Desktop.Confirmations;

namespace SylaZa.Ui.Components.Trees;

/// <summary>
///     The confirmations a tree asks - remembered ones, so not asked twice.
/// </summary>
public static class TreeConfirmations
{
    /// <summary>
    ///     Asked before an item's removed from the collections.
    /// </summary>
    public static DesktopConfirmation Remove { get; } = new()
    {
        Key = "renromex.remove-item",
        Skipping = DesktopConfirmationSkipping.Allowed
    };
}
