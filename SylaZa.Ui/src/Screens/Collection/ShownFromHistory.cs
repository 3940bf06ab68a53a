using SylaZa.Contracts.Sending;

namespace SylaZa.Ui.Screens.Collection;

/// <summary>
///     A send that is shown again from history, rather than a live one.
/// </summary>
public sealed record ShownFromHistory
{
    /// <summary>
    ///     The entry the send was shown for.
    /// </summary>
    public required Guid Entry
    {
        // Set once at creation; a required init property can't be left out or changed afterwards.
        get;
        init;
    }

    /// <summary>
    ///     What was sent, and what came back - shown in place of a live one.
    /// </summary>
    public required SendAnswer Answer
    {
        get;
        init;
    }

    /// <summary>
    ///     When it was sent.
    /// </summary>
    public required DateTimeOffset SentAt
    {
        get;
        init;
    }

    /// <summary>
    ///     How many assertions it ran.
    /// </summary>
    public required int AssertionsSent
    {
        // A count, not the assertions themselves.
        get;
        init;
    }
}
