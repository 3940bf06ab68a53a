using SylaZa.Contracts.Runs;

namespace SylaZa.Ui.Components.Runs;

/// <summary>
/// A run scheduler's options, as gathered from the dialog: what to run,
/// from where, on which cadence, and — for the daily cadence — at what
/// time, in the client's local time.
/// </summary>
public sealed record ScheduleOptions
{
	/// <summary>
	/// The run composition the schedule fires.
	/// </summary>
	public required RunOptions Run { get; init; }

	/// <summary>
	/// The environment the run reads from, or <see langword="null"/> when
	/// the schedule runs without one.
	/// </summary>
	public Guid? EnvironmentId { get; init; }

	/// <summary>
	/// The period between runs.
	/// </summary>
	public required RunScheduleInterval Interval { get; init; }

	/// <summary>
	/// The local wall time of the day's run, for the daily cadence.
	/// </summary>
	public TimeOnly DailyAt { get; init; }
}
