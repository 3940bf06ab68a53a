using Jalronor.Sdk.Desktop.Ui.Components.Confirmations;

namespace SylaZa.Ui.Screens.Collection;

/// <summary>
///     A pending confirmation to leave with unsaved changes: the action asked for, the tabs it
///     covers, what to do once left, and the outcome to complete.
/// </summary>
internal sealed record Leaving
{
    public required UnsavedChangesAction Action { get; init; }

    /// <summary>
    /// Tabs, Leave and Closing are not required, so a record built without them holds null until
    /// set.
    /// </summary>
    public IReadOnlyList<Guid> Tabs { get; init; } = null!;

    public Func<Task> Leave { get; init; } = null!;

    /// <summary>
    /// Completed with the user's choice; whoever awaits it stays blocked until then.
    /// </summary>
    public TaskCompletionSource<bool> Closing { get; init; } = null!;
}
