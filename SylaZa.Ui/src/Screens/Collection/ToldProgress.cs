using Jalronor.Sdk.Ui;
using SylaZa.Contracts.Sending;

namespace SylaZa.Ui.Screens.Collection;

/// <summary>
///     Passes a running send's progress on to the state of the screen that shows it - and stops passing it on once
///     the screen has gone.
/// </summary>
/// <remarks>
///     A send that is still under way may go on reporting after its screen has been torn down; those reports are
///     dropped.
/// </remarks>
internal sealed class ToldProgress : IProgress<TransferProgress>
{
    /// <summary>
    ///     Whether the screen has gone - once it has, nothing is passed on any more.
    /// </summary>
    private volatile bool _over;

    /// <summary>
    /// Never reassigned after construction; every report goes to this one state.
    /// </summary>
    private ObservedState<TransferProgress> _state;

    /// <summary>
    ///     Sets up the passing on of a running send's progress into a state.
    /// </summary>
    /// <param name="state">The state the send's progress is passed on to.</param>
    public ToldProgress(ObservedState<TransferProgress> state) => _state = state;

    /// <summary>
    ///     Passes on a running send's progress - unless the screen has been torn down.
    /// </summary>
    /// <param name="value">How far the send has got.</param>
    public void Report(TransferProgress value)
    {
        // The flag is volatile, so a report arriving on another thread after Stop sees it set
        // without a lock.
        if (_over)
        {
            return;
        }

        // A report that read the flag just before Stop may still set the state once; only later
        // reports are dropped.
        _state.Set(value);
    }

    /// <summary>
    ///     Says the screen has gone - so nothing is passed on any more.
    /// </summary>
    public void Stop() => _over = true;
}
