using System.Globalization;
using System.IO;
using SylaZa.Application.Runs;
using SylaZa.Domain.Runs;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Domain.Identifiers;
using Microsoft.Extensions.Logging;

namespace SylaZa.Infrastructure.Runs;

/// <summary>The folder a scheduled run's reports are kept in, each in its own file, named for when the
/// run began.</summary>
public sealed class ScheduledRunReportFiles : IScheduledRunReports
{
	/// <summary>The folder the reports sit in.</summary>
	public const string FolderName = "runs";

	/// <summary>What a report whose file is not there is read as - empty.</summary>
	private static readonly SylaZa.Contracts.Runs.ScheduledRunReport Nothing = new()
	{
		Started = DateTimeOffset.MinValue,
		Ended = DateTimeOffset.MinValue,
	};

	private readonly IAppDataFolder _folder;
	private readonly TimeProvider _clock;
	private readonly ILogger<ScheduledRunReportFiles> _log;

	/// <param name="folder">The app's own data folder.</param>
	/// <param name="clock">When a write happened.</param>
	/// <param name="log">Where a failed read or write is written down.</param>
	public ScheduledRunReportFiles(IAppDataFolder folder, TimeProvider clock, ILogger<ScheduledRunReportFiles> log)
	{
		ArgumentNullException.ThrowIfNull(folder);
		ArgumentNullException.ThrowIfNull(clock);
		ArgumentNullException.ThrowIfNull(log);

		_folder = folder;
		_clock = clock;
		_log = log;
	}

	/// <summary>The name a run's report is kept under - its start time, to the millisecond, in UTC. The
	/// millisecond is what keeps two runs from one start from being one file.</summary>
	/// <param name="started">When the run began.</param>
	/// <returns>The file name.</returns>
	public static string FileNameOf(DateTimeOffset started) =>
		$"{started.UtcDateTime.ToString("yyyyMMdd'T'HHmmssfff'Z'", CultureInfo.InvariantCulture)}.json";

	/// <inheritdoc/>
	public async Task KeepAsync(
		SavedProjectId collection,
		RunScheduleId schedule,
		SylaZa.Contracts.Runs.ScheduledRunReport report,
		CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(report);

		// The file name comes from report.Started, so a later ReadAsync or ForgetAsync must pass
		// that same instant to the millisecond to find this file.
		await FileOf(collection, schedule, report.Started).WriteAsync(report, cancellationToken).ConfigureAwait(false);
	}

	/// <inheritdoc/>
	public async Task<SylaZa.Contracts.Runs.ScheduledRunReport?> ReadAsync(
		SavedProjectId collection,
		RunScheduleId schedule,
		DateTimeOffset started,
		CancellationToken cancellationToken)
	{
		DesktopJsonReading<SylaZa.Contracts.Runs.ScheduledRunReport> reading =
			await FileOf(collection, schedule, started).ReadAsync(cancellationToken).ConfigureAwait(false);

		// A file that is not there reads as the empty report, which is no report at all.
		return ReferenceEquals(reading.Value, Nothing) ? null : reading.Value;
	}

	/// <inheritdoc/>
	public Task ForgetAsync(
		SavedProjectId collection,
		RunScheduleId schedule,
		IReadOnlyCollection<DateTimeOffset> started,
		CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(started);

		return Task.Run(() =>
		{
			// Cancellation is only checked before the task starts; once the loop begins, every
			// listed report is attempted.
			foreach (DateTimeOffset at in started)
			{
				// Built from the same NameOf as writes, so a start time off by even one
				// millisecond names a different file and removes nothing.
				string file = Path.Combine(_folder.Path, NameOf(collection, schedule, at));
				try
				{
					// File.Delete does nothing when the file is already gone; only a missing
					// folder throws, and that too means nothing is left to remove.
					File.Delete(file);
				}
				catch (DirectoryNotFoundException)
				{
				}
				catch (IOException exception)
				{
					// A locked or denied file is logged and skipped, so the remaining reports are
					// still tried and the call does not fail.
					ScheduledRunReportFilesLog.Undeleted(_log, file, exception);
				}
				catch (UnauthorizedAccessException exception)
				{
					ScheduledRunReportFilesLog.Undeleted(_log, file, exception);
				}
			}
		}, cancellationToken);
	}

	/// <inheritdoc/>
	public Task ForgetAsync(SavedProjectId collection, RunScheduleId schedule, CancellationToken cancellationToken)
	{
		// Only the one schedule's folder, with everything in it.
		return Task.Run(() => Delete(Path.Combine(
			_folder.Path,
			FolderName,
			collection.ToCanonicalString(),
			schedule.ToCanonicalString())), cancellationToken);
	}

	/// <inheritdoc/>
	public Task ForgetAsync(SavedProjectId collection, CancellationToken cancellationToken)
	{
		// The collection's whole folder, every schedule's reports with it.
		return Task.Run(() => Delete(Path.Combine(_folder.Path, FolderName, collection.ToCanonicalString())), cancellationToken);
	}

	/// <summary>A folder and what is in it, removed.</summary>
	/// <param name="path">The folder.</param>
	private void Delete(string path)
	{
		try
		{
			// Checking first keeps a schedule or collection that never had reports from throwing;
			// a folder that disappears between the check and the delete lands in the IOException
			// branch.
			if (Directory.Exists(path))
			{
				// Recursive, so a collection's folder takes every schedule's subfolder and report
				// with it.
				Directory.Delete(path, recursive: true);
			}
		}
		catch (IOException exception)
		{
			ScheduledRunReportFilesLog.Undeleted(_log, path, exception);
		}
		catch (UnauthorizedAccessException exception)
		{
			ScheduledRunReportFilesLog.Undeleted(_log, path, exception);
		}
	}

	/// <summary>The file a run's report is kept in.</summary>
	/// <param name="collection">The collection.</param>
	/// <param name="schedule">The schedule.</param>
	/// <param name="started">When the run began.</param>
	/// <returns>The file.</returns>
	private DesktopJsonFile<SylaZa.Contracts.Runs.ScheduledRunReport> FileOf(
		SavedProjectId collection,
		RunScheduleId schedule,
		DateTimeOffset started) =>
		new(
			_folder,
			NameOf(collection, schedule, started),
			ScheduledRunReportJsonContext.Default.ScheduledRunReport,
			Nothing,
			clock: _clock,
			log: _log,
			validate: static report => report.Steps is not null && report.Totals is not null);

	/// <summary>The path a run's report is kept under, relative to the app's own folder.</summary>
	/// <param name="collection">The collection.</param>
	/// <param name="schedule">The schedule.</param>
	/// <param name="started">When the run began.</param>
	/// <returns>The path.</returns>
	private static string NameOf(SavedProjectId collection, RunScheduleId schedule, DateTimeOffset started) =>
		Path.Combine(
			FolderName,
			collection.ToCanonicalString(),
			schedule.ToCanonicalString(),
			FileNameOf(started));
}

/// <summary>The lines a scheduled run's report files write.</summary>
internal static partial class ScheduledRunReportFilesLog
{
	/// <summary>A report's removal did not happen, and the file is left where it is.</summary>
	/// <param name="log">Where the line is written.</param>
	/// <param name="path">The file left on disk.</param>
	/// <param name="exception">What the removal threw.</param>
	[LoggerMessage(
		EventId = 1,
		Level = LogLevel.Warning,
		Message = "The report of a scheduled run at {Path} could not be deleted, and is left where it is.")]
	public static partial void Undeleted(ILogger log, string path, Exception? exception);
}
