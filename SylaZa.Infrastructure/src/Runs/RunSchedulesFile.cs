using System.Globalization;
using SylaZa.Application.Runs;
using SylaZa.Domain.Environments;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Runs;
using SylaZa.Infrastructure.Storage;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Domain.Identifiers;
using Microsoft.Extensions.Logging;

namespace SylaZa.Infrastructure.Runs;

/// <summary>The file scheduled runs are kept in.</summary>
public sealed class RunSchedulesFile : IRunScheduleRepository
{
	/// <summary>The file's name.</summary>
	public const string FileName = "schedules.json";

	/// <summary>The only shape the file is ever written in.</summary>
	public const int Version = 1;

	/// <summary>What the file reads as when it has not been written yet: no schedules.</summary>
	private static readonly RunSchedulesRecord Nothing = new() { Version = Version, Schedules = [] };

	/// <summary>The wording a daily interval is kept under.</summary>
	private const string Daily = "daily";

	/// <summary>The spaces an every interval can mean, by the wording the file keeps.</summary>
	private static readonly IReadOnlyDictionary<string, TimeSpan> Spaces =
		new Dictionary<string, TimeSpan>(StringComparer.Ordinal)
		{
			["5m"] = TimeSpan.FromMinutes(5),
			["15m"] = TimeSpan.FromMinutes(15),
			["30m"] = TimeSpan.FromMinutes(30),
			["1h"] = TimeSpan.FromHours(1),
			["6h"] = TimeSpan.FromHours(6),
			["12h"] = TimeSpan.FromHours(12),
		};

	private readonly DesktopJsonFile<RunSchedulesRecord> _file;

	/// <param name="folder">The app's own data folder.</param>
	/// <param name="clock">When a write happened.</param>
	/// <param name="log">Where a failed load or save is written down.</param>
	public RunSchedulesFile(IAppDataFolder folder, TimeProvider clock, ILogger<RunSchedulesFile> log)
	{
		ArgumentNullException.ThrowIfNull(folder);
		ArgumentNullException.ThrowIfNull(clock);
		ArgumentNullException.ThrowIfNull(log);

		// The same Parsed check runs here as the validate step, so a file that would read back as
		// nothing is already rejected at load and logged there.
		_file = new DesktopJsonFile<RunSchedulesRecord>(
			folder,
			FileName,
			StoredJsonContext.Default.RunSchedulesRecord,
			Nothing,
			clock,
			log,
			validate: record => Parsed(record) is not null);
	}

	/// <inheritdoc/>
	public async Task<IReadOnlyList<RunSchedule>> ReadAsync(CancellationToken cancellationToken)
	{
		RunSchedulesRecord? record = (await _file.ReadAsync(cancellationToken)
			.ConfigureAwait(false))
			.Value;
		// A record that fails to parse reads back as no schedules at all, never as the ones that
		// did parse.
		return Parsed(record) ?? [];
	}

	/// <inheritdoc/>
	public async Task SaveAsync(IReadOnlyList<RunSchedule> schedules, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(schedules);

		// Schedules are written in the order given; RecordOf picks the interval's key by its exact
		// TimeSpan, so an every interval outside Spaces makes First throw here rather than write a
		// wording that would not read back.
		RunSchedulesRecord record = new()
		{
			Version = Version,
			Schedules = [.. schedules.Select(RecordOf)],
		};
		await _file.WriteAsync(record, cancellationToken).ConfigureAwait(false);
	}

	/// <summary>The record a schedule is kept as.</summary>
	/// <param name="schedule">The schedule.</param>
	/// <returns>The record.</returns>
	private static RunScheduleRecord RecordOf(RunSchedule schedule) => new()
	{
		Id = schedule.Id.ToCanonicalString(),
		CollectionId = schedule.Collection.ToCanonicalString(),
		FolderId = schedule.Folder?.ToCanonicalString(),
		Name = schedule.Name,
		EnvironmentId = schedule.Environment?.ToCanonicalString(),
		Interval = schedule.Interval.Every is { } every
			? Spaces.First(space => space.Value == every).Key
			: Daily,
		DailyAt = schedule.Interval.DailyAt?.ToString("HH:mm", CultureInfo.InvariantCulture),
		Enabled = schedule.Enabled,
		Since = schedule.Since,
		Unchecked = [.. schedule.Plan.Unchecked.Select(static request => request.ToCanonicalString())],
		Iterations = schedule.Plan.Iterations,
		DataFile = schedule.Plan.DataFile,
		DelayMilliseconds = (long)schedule.Plan.Delay.TotalMilliseconds,
		StopOnFirstFailure = schedule.Plan.StopOnFirstFailure,
		Runs = [.. schedule.Runs.Select(static run => new ScheduledRunRecord
		{
			Started = run.Started,
			Ended = run.Ended,
			Requests = run.Requests,
			Passed = run.Passed,
			Failed = run.Failed,
			Errors = run.Errors,
			Incomplete = run.Incomplete,
			Seen = run.Seen,
		})],
	};

	/// <summary>Every schedule a record names - or <see langword="null"/> when a single one cannot
	/// be, so the file is read back as nothing rather than in part.</summary>
	/// <param name="record">The record, absent when the file had not been written to.</param>
	/// <returns>The schedules, or <see langword="null"/> when the record is not one to return.</returns>
	private static List<RunSchedule>? Parsed(RunSchedulesRecord? record)
	{
		// A missing file reads as Nothing, which passes this check; any other version, or a null
		// schedule list, makes the whole file unreadable.
		if (record?.Version != Version || record.Schedules is not { } stored)
		{
			return null;
		}

		List<RunSchedule> schedules = new(stored.Length);
		foreach (RunScheduleRecord entry in stored)
		{
			// One null entry or one bad schedule discards the whole list, so a save never writes
			// back a partial set as if it were complete.
			if (entry is not { } schedule || Parsed(schedule) is not { } parsed)
			{
				return null;
			}

			schedules.Add(parsed);
		}

		return schedules;
	}

	/// <summary>The one schedule a record names - or <see langword="null"/> when any part of it will not
	/// read back.</summary>
	/// <param name="record">The record.</param>
	/// <returns>The schedule, or <see langword="null"/> when the record is not one to return.</returns>
	private static RunSchedule? Parsed(RunScheduleRecord record)
	{
		// Id, collection and a non-blank name are required; a missing or unknown interval rejects
		// the schedule too.
		if (!Guid.TryParse(record.Id, out Guid identifier)
			|| !Guid.TryParse(record.CollectionId, out Guid collection)
			|| string.IsNullOrWhiteSpace(record.Name)
			|| IntervalOf(record) is not { } interval)
		{
			return null;
		}

		Guid? folder = null;
		// An absent folder means the whole collection, but text that is present and not a Guid
		// rejects the record rather than widening the run to everything.
		if (record.FolderId is { } folderText)
		{
			if (!Guid.TryParse(folderText, out Guid parsed))
			{
				return null;
			}

			folder = parsed;
		}

		Guid? environment = null;
		if (record.EnvironmentId is { } environmentText)
		{
			if (!Guid.TryParse(environmentText, out Guid parsed))
			{
				return null;
			}

			environment = parsed;
		}

		HashSet<RequestId> uncheckedRequests = [];
		// A missing list reads as nothing unchecked; a duplicate id collapses into one entry in
		// the set.
		foreach (string? text in record.Unchecked ?? [])
		{
			if (!Guid.TryParse(text, out Guid id))
			{
				return null;
			}

			uncheckedRequests.Add(new RequestId(id));
		}

		ScheduledPlan plan = new()
		{
			Unchecked = uncheckedRequests,
			Iterations = record.Iterations,
			DataFile = record.DataFile,
			Delay = TimeSpan.FromMilliseconds(record.DelayMilliseconds),
			StopOnFirstFailure = record.StopOnFirstFailure,
		};
		// The plan is held to the same rules a new one must meet, so a hand-edited file cannot
		// bring back, say, a negative delay.
		if (plan.Refusal() is not null)
		{
			return null;
		}

		return RunSchedule.Restore(
			new RunScheduleId(identifier),
			new Jalronor.Sdk.Desktop.Projects.SavedProjectId(collection),
			folder is { } restoredFolder ? new FolderId(restoredFolder) : null, record.Name,
			environment is { } restoredEnvironment ? new EnvironmentId(restoredEnvironment) : null, plan, interval, record.Enabled, record.Since,
			[.. (record.Runs ?? []).OfType<ScheduledRunRecord>().Select(static run => new ScheduledRun
			{
				Started = run.Started,
				Ended = run.Ended,
				Requests = run.Requests,
				Passed = run.Passed,
				Failed = run.Failed,
				Errors = run.Errors,
				Incomplete = run.Incomplete,
				Seen = run.Seen,
			})]);
	}

	/// <summary>The interval a record names - its space's, or the wall-clock time a daily one sits at -
	/// or <see langword="null"/> when the interval is none it can be, or its time cannot be read.</summary>
	/// <param name="record">The record.</param>
	/// <returns>The interval, or <see langword="null"/> when there is none.</returns>
	private static RunInterval? IntervalOf(RunScheduleRecord record)
	{
		// Ordinal lookup, so "5M" or " 5m" is not a space and falls through to the daily check,
		// where it is rejected.
		if (record.Interval is { } wording && Spaces.TryGetValue(wording, out TimeSpan every))
		{
			return RunInterval.Of(every);
		}

		// A daily interval needs its time as exact two-digit 24-hour "HH:mm", for example "07:30";
		// "7:30" or "07:30:00" rejects the record.
		if (record.Interval != Daily || !TimeOnly.TryParseExact(
			record.DailyAt,
			"HH:mm",
			CultureInfo.InvariantCulture,
			DateTimeStyles.None,
			out TimeOnly dailyAt))
		{
			return null;
		}

		return RunInterval.Daily(dailyAt);
	}
}
