using SylaZa.Contracts.Runs;

using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Runs;

#region ScheduleIntervalWording

/// <summary>
/// Presentation-side naming for the schedule intervals: the contract enum
/// is transport vocabulary, so the dialog owns how each value reads to a
/// person.
/// </summary>
public sealed class ScheduleIntervalWording
{
	/// <summary>
	/// The culture-bound resource handle.
	/// </summary>
	/// <param name="text">
	/// Cultured intervals wording.
	/// </param>
	public ScheduleIntervalWording(IStringLocalizer<ScheduleIntervalWording> text)
	{
		// Fails at construction rather than on the first label lookup.
		ArgumentNullException.ThrowIfNull(text);

		Text = text;
	}

	/// <summary>
	/// The keys below must exist in the resource file; the localizer returns the key itself when
	/// one is missing.
	/// </summary>
	private IStringLocalizer<ScheduleIntervalWording> Text { get; }
	/// <summary>
	/// The label for a period value, in the active culture.
	/// </summary>
	/// <param name="interval">
	/// The period the row binds to.
	/// </param>
	/// <returns>
	/// The localized wording.
	/// </returns>
	public string Of(RunScheduleInterval interval)
	{
		// Every value not listed here, including Daily and any value added to the enum later,
		// reads as the daily label, so a new interval shows the wrong wording until it gets its
		// own case.
		return interval switch
		{
			RunScheduleInterval.FiveMinutes => this.Text["ScheduleInterval_FiveMinutes"],
			RunScheduleInterval.FifteenMinutes => this.Text["ScheduleInterval_FifteenMinutes"],
			RunScheduleInterval.ThirtyMinutes => this.Text["ScheduleInterval_ThirtyMinutes"],
			RunScheduleInterval.OneHour => this.Text["ScheduleInterval_OneHour"],
			RunScheduleInterval.SixHours => this.Text["ScheduleInterval_SixHours"],
			RunScheduleInterval.TwelveHours => this.Text["ScheduleInterval_TwelveHours"],

			_ => this.Text["ScheduleInterval_Daily"],
		};
	}
}
#endregion
