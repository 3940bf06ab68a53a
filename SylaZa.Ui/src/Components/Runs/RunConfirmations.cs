using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Desktop.DependencyInjection;

namespace SylaZa.Ui.Components.Runs;

/// <summary>
/// What it costs to leave this client mid-way: every step of any run aborts silently. The
/// application's shutdown notice says as much, but only once the quit is under way; this
/// asks first, with the window still as it is. The notice can always be skipped.
/// </summary>
public sealed class RunConfirmations
{
    /// <summary>Leaving this client ends every step of any run silently.</summary>
    public static DesktopConfirmation QuitDuringRun { get; } = new()
    {
        Key = "renromex.quit-during-run",
        Skipping = DesktopConfirmationSkipping.Allowed,
    };

    /// <summary>Running a collection runs what its requests hold on disk, not this copy:
    /// run the open one, or save it first. The run bar's dialog can always be skipped.</summary>
    public static DesktopConfirmation RunUnsaved { get; } = new()
    {
        Key = "renromex.run-unsaved",
        Skipping = DesktopConfirmationSkipping.Allowed,
    };

    /// <summary>
    /// Private so no instance is made; the type serves only as the owner of these confirmations.
    /// </summary>
    private RunConfirmations()
    {
    }

    /// <summary>
    /// Title and hint are localization keys, and neither confirmation has detail text.
    /// </summary>
    internal static void Register(DesktopConfirmationsBuilder confirmations) =>
        confirmations
            .Skippable<RunConfirmations>(
                QuitDuringRun,
                title: "RunConfirmations_AskBeforeQuittingDuringRun",
                detail: null,
                hint: "RunConfirmations_AskBeforeQuittingDuringRun_Hint")
            .Skippable<RunConfirmations>(
                RunUnsaved,
                title: "RunConfirmations_AskBeforeRunningUnsaved",
                detail: null,
                hint: "RunConfirmations_AskBeforeRunningUnsaved_Hint");
}
