using Jalronor.Sdk.Desktop.Confirmations;

namespace SylaZa.Ui.Components.Environments;

/// <summary>
/// The environments drawer's standing confirmations. Fixed keys, the same across a
/// machine.
/// </summary>
public static class EnvironmentConfirmations
{
    /// <summary>
    /// Removing an environment. Skippable.
    /// </summary>
    public static DesktopConfirmation Remove { get; } = new()
    {
        Key = "renromex.remove-environment",
        Skipping = DesktopConfirmationSkipping.Allowed,
    };

    /// <summary>
    /// Exporting the environments together with their secrets. Skippable.
    /// </summary>
    public static DesktopConfirmation ExportSecrets { get; } = new()
    {
        Key = "renromex.export-secrets",
        Skipping = DesktopConfirmationSkipping.Allowed,
    };
}
