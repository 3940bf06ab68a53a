/*
 * Imports a collection file into a new saved collection, optionally saves an environment and
 * global variables, narrows the run to named folders, then streams the run while reporting each
 * step, and finally writes the chosen exports and returns an exit code. The public RunAsync calls
 * the steps in that order. Any step that writes an error to the error stream ends the run with the
 * usage-error code. A close guard and the run loop share the _interrupted flag, so a close request
 * stops the loop after the step in progress.
 */
using SylaZa.Application.Environments;
using SylaZa.Application.History;
using SylaZa.Application.Requests;
using SylaZa.Application.Runs;
using SylaZa.Application.Transfer;
using SylaZa.Cli.Reporting;
using SylaZa.Contracts.Collections;
using SylaZa.Contracts.Environments;
using SylaZa.Contracts.Runs;
using SylaZa.Contracts.Transfer;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Runs;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Console;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Projects;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace SylaZa.Cli.Running;

/// <summary>
/// Runs one collection imported from the file named on the
/// command line. The environment, the globals and the folders
/// named there go with it, and the results are reported.
/// </summary>
internal sealed class CollectionRun
{
	private readonly IServiceProvider _services;
	private readonly RunArguments _arguments;
	private readonly CommandLineConsole _console;
	private readonly IStringLocalizer<RenromexCommandLine> _text;
	/// <summary>
	/// Starts at 0 and becomes 1 the first time the close guard runs. The guard writes it with
	/// Interlocked and the run loop reads it with Volatile.
	/// </summary>
	private int _interrupted;

	public CollectionRun(
		IServiceProvider services,
		RunArguments arguments,
		CommandLineConsole console,
		IStringLocalizer<RenromexCommandLine> text)
	{
		_services = services;
		_arguments = arguments;
		_console = console;
		_text = text;
	}

	public async Task<int> RunAsync(
		CancellationToken cancellationToken)
	{
		// Every dispatcher call in this run goes through this scope's dispatcher, and the scope is
		// disposed when RunAsync returns.
		await using var scope = _services.CreateAsyncScope();
		var dispatcher = scope.ServiceProvider
			.GetRequiredService<IDispatcher>();

		var collection = await ImportAsync(
			dispatcher,
			cancellationToken).ConfigureAwait(false);
		// A null id means the import failed, and the reason has already been written to the error
		// stream.
		if (collection is null)
		{
			return ExitCodes.UsageError;
		}

		if (!await UseTheEnvironmentAsync(
			dispatcher,
			collection.Value,
			cancellationToken).ConfigureAwait(false))
		{
			return ExitCodes.UsageError;
		}

		if (!await KeepTheGlobalsAsync(
			dispatcher,
			cancellationToken).ConfigureAwait(false))
		{
			return ExitCodes.UsageError;
		}

		var plan = await PlanAsync(
			collection.Value,
			cancellationToken).ConfigureAwait(false);
		if (plan is null)
		{
			return ExitCodes.UsageError;
		}

		var lifetime = _services
			.GetRequiredService<ConsoleDesktopLifetime>();
		// The guard is added only after planning, and the using disposes it when the run returns.
		// Every call sets the flag, but the guard answers false on the first call and true on
		// every later one.
		using var guard = lifetime.AddCloseGuard(
			(_, _) => Task.FromResult(
				Interlocked.Exchange(ref _interrupted, 1) == 1));

		return await RunAsync(
			dispatcher,
			collection.Value,
			plan,
			cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// Reads the collection file and turns it into a new saved
	/// collection, the one the run reads.
	/// </summary>
	private async Task<Guid?> ImportAsync(
		IDispatcher dispatcher,
		CancellationToken cancellationToken)
	{
		// A relative path is resolved against the current directory, so error messages show the
		// full path.
		var path = Path.GetFullPath(_arguments.Collection);
		var read = await dispatcher
			.QueryAsync(
				new ReadCollectionFile(path),
				cancellationToken)
			.ConfigureAwait(false);
		var imported = read.Collection;
		if (imported is null)
		{
			// Only the Unreadable outcome gets its own message; every other outcome is reported as
			// not a collection.
			await TellAsync(
				read.Outcome ==
					CollectionReadingOutcome.Unreadable
						? "Cli_Error_Unreadable"
						: "Cli_Error_NotACollection",
				path).ConfigureAwait(false);
			return null;
		}

		var name = imported.Collection.Name.Trim();
		// A blank or whitespace-only collection name falls back to the file name without its
		// extension.
		var title = string.IsNullOrEmpty(name)
			? Path.GetFileNameWithoutExtension(path)
			: name;
		var answer = await dispatcher
			.SendAsync(
				new ImportCollection(
					imported,
					title[..Math.Min(title.Length, CollectionNameLimits.MaximumLength)].Trim()),
				cancellationToken)
			.ConfigureAwait(false);
		// A missing created id means the import was refused; the same not-a-collection message is
		// reused and null is returned.
		if (answer.CreatedId is null)
		{
			await TellAsync(
				"Cli_Error_NotACollection",
				path).ConfigureAwait(false);
		}
		return answer.CreatedId;
	}

	/// <summary>
	/// The environment is one read from the file named and added,
	/// or the active one; the variables named on the command line
	/// go over it, or over a new one.
	/// </summary>
	private async Task<bool> UseTheEnvironmentAsync(
		IDispatcher dispatcher,
		Guid collection,
		CancellationToken cancellationToken)
	{
		// With no environment file and no variables given, the saved environments and the active
		// one are left untouched.
		if (_arguments.Environment is null
			&& _arguments.EnvironmentVariables.Count == 0)
		{
			return true;
		}

		// The whole list is saved back below, so it is read with secrets included.
		var current = await dispatcher.QueryAsync(
			new ListEnvironments(collection) { WithSecrets = true },
			cancellationToken).ConfigureAwait(false);
		var environments = current.Environments.ToList();
		var chosen = current.Active;

		var file = _arguments.Environment;
		if (file is not null)
		{
			var path = Path.GetFullPath(file);
			var imported = await dispatcher
				.QueryAsync(
					new ImportEnvironment(path),
					cancellationToken)
				.ConfigureAwait(false);
			if (imported.Outcome !=
				EnvironmentImportOutcome.Imported)
			{
				await TellAsync(
					"Cli_Error_NotAnEnvironment",
					path).ConfigureAwait(false);
				return false;
			}

			// The imported environment gets a fresh id and a name made unique among the existing
			// ones. It becomes the chosen environment even when another one is active.
			chosen = new EnvironmentDraft
			{
				Id = Guid.NewGuid(),
				Name = Unique(imported.Name, environments),
				Variables = imported.Variables
			};
			environments.Add(chosen);
		}

		if (_arguments.EnvironmentVariables.Count > 0)
		{
			// No environment file and no active environment: the variables go into a new, empty
			// environment with a localized name.
			if (chosen is null)
			{
				chosen = new EnvironmentDraft
				{
					Id = Guid.NewGuid(),
					Name = Unique(
						_text["Cli_EnvironmentOfTheVariables"],
						environments)
				};
				environments.Add(chosen);
			}

			// The changed copy replaces the list entry with the same id, so the saved list and the
			// selected id agree.
			var over = chosen with
			{
				Variables = Over(
					chosen.Variables,
					_arguments.EnvironmentVariables)
			};
			environments[environments.FindIndex(environment =>
				environment.Id == over.Id)] = over;
			chosen = over;
		}

		var kept = await dispatcher
			.SendAsync(
				new SaveEnvironments(collection, environments),
				cancellationToken)
			.ConfigureAwait(false);
		// The environment is selected only if the save was accepted; otherwise the save's own
		// refusal is reported.
		var active = kept.Refusal is null
			? await dispatcher
				.SendAsync(
					new SelectEnvironment(collection, chosen.Id),
					cancellationToken)
				.ConfigureAwait(false)
			: kept;
		return await AcceptedAsync(active.Refusal)
			.ConfigureAwait(false);
	}

	/// <summary>
	/// The globals kept are the ones in the file named on the
	/// command line.
	/// </summary>
	private async Task<bool> KeepTheGlobalsAsync(
		IDispatcher dispatcher,
		CancellationToken cancellationToken)
	{
		var file = _arguments.Globals;
		if (file is null)
		{
			return true;
		}

		var path = Path.GetFullPath(file);
		var read = await dispatcher
			.QueryAsync(
				new ImportEnvironment(path) { Globals = true },
				cancellationToken)
			.ConfigureAwait(false);
		if (read.Outcome != EnvironmentImportOutcome.Imported)
		{
			await TellAsync(
				"Cli_Error_NotGlobals",
				path).ConfigureAwait(false);
			return false;
		}

		// The globals saved are exactly the variables read from the file.
		var saved = await dispatcher
			.SendAsync(
				new SaveGlobalVariables(
					new GlobalVariablesDraft
					{
						Variables = read.Variables
					}),
				cancellationToken)
			.ConfigureAwait(false);
		return await AcceptedAsync(saved.Refusal).ConfigureAwait(false);
	}

	private async Task<RunPlan?> PlanAsync(
		Guid collection,
		CancellationToken cancellationToken)
	{
		var repository = _services
			.GetRequiredService<ICollectionContentRepository>();
		var read = await repository.ReadAsync(
			new SavedProjectId(collection),
			cancellationToken).ConfigureAwait(false);
		// A null folder gives a plan of the whole collection; with no folders named, that plan is
		// returned unchanged.
		var plan = RunPlan.Of(read.Content, null);
		if (_arguments.Folders.Count == 0)
		{
			return plan;
		}

		var chosen = new HashSet<RequestId>();
		foreach (var name in _arguments.Folders)
		{
			// An exact, case-sensitive match is tried first. A case-insensitive match is tried
			// only when no exact one exists, and every folder that matches is taken.
			var folders = read.Content.Folders
				.Where(folder => string.Equals(
					folder.Name,
					name,
					StringComparison.Ordinal))
				.ToList();
			if (folders.Count == 0)
			{
				folders = read.Content.Folders
					.Where(folder => string.Equals(
						folder.Name,
						name,
						StringComparison.OrdinalIgnoreCase))
					.ToList();
			}
			if (folders.Count == 0)
			{
				await TellAsync(
					"Cli_Error_FolderNotFound",
					name).ConfigureAwait(false);
				return null;
			}

			// Each matched folder's own plan supplies its request ids, and the set collects them
			// across all the names given.
			chosen.UnionWith(folders.SelectMany(folder =>
				RunPlan.Of(
					read.Content,
					folder.Id).Requests.Select(request => request.Id)));
		}

		// Every request in the whole plan is checked exactly when it belongs to one of the named
		// folders, and unchecked otherwise.
		foreach (var request in plan.Requests.ToList())
		{
			plan.Check(request.Id, chosen.Contains(request.Id));
		}
		return plan;
	}

	private async Task<int> RunAsync(
		IDispatcher dispatcher,
		Guid collection,
		RunPlan plan,
		CancellationToken cancellationToken)
	{
		var services = _services;
		var time = services.GetRequiredService<TimeProvider>();
		// The console reporter exists only when the Cli reporter kind was asked for; otherwise
		// steps and summary are not printed.
		var reporter = _arguments.Reporters.Contains(ReporterKind.Cli)
			? new CliReporter(
				_console.Output,
				_text,
				_arguments.Color)
			: null;
		var command = new RunCollection
		{
			CollectionId = collection,
			Unchecked = plan.Requests
				.Where(request => !request.Checked)
				.Select(request => request.Id.Value)
				.ToHashSet(),
			Iterations = _arguments.IterationData is null
				? _arguments.Iterations
				: 1,
			DataFile =
				_arguments.IterationData is null
					? null
					: Path.GetFullPath(_arguments.IterationData),
			Delay = _arguments.Delay,
			StopOnFirstFailure = _arguments.Bail,
			WithResponses = _arguments.Verbose
		};
		var results = new List<RunStepResult>();
		var report = new RunReport
		{
			Started = time.GetUtcNow()
		};
		// At least 1, so the division below cannot divide by zero when no request is checked.
		var checkedTotal = Math.Max(plan.Checked.Count, 1);

		await foreach (var progress in dispatcher
			.Stream(command, cancellationToken)
			.ConfigureAwait(false))
		{
			// A refusal of the data file ends the run at once with the usage-error code, before
			// any summary or export.
			if (progress.Refusal is
				{ } data)
			{
				await TellAsync(
					"Cli_Error_DataRefused",
					command.DataFile!,
					Refusal(data)).ConfigureAwait(false);
				return ExitCodes.UsageError;
			}

			if (progress.Step is
				{ } step)
			{
				results.Add(step);
				report = report.With(RunSteps.Reported(step));
				// The sent request and response are looked up only in verbose mode, and only when
				// the step has a history entry.
				var entry = _arguments.Verbose
					&& step.HistoryEntry is { } sent
					? await dispatcher.QueryAsync(
						new GetSentEntry(
							collection,
							sent),
						cancellationToken).ConfigureAwait(false)
					: null;
				// Integer division, floored at 1. For example, Planned 6 with 3 checked requests
				// gives 2, and Planned 2 with 3 checked gives 0, raised to 1.
				reporter?.Step(
					step,
					Math.Max(progress.Planned / checkedTotal, 1),
					entry);
			}

			// The flag is checked after each progress item; breaking stops reading the stream and
			// goes on to the summary.
			if (Volatile.Read(ref _interrupted) == 1)
			{
				break;
			}
		}

		var interrupted = Volatile.Read(ref _interrupted) == 1;
		report = report with
		{
			Ended = time.GetUtcNow(),
			Interrupted = interrupted
		};
		reporter?.Summary(report);

		// JSON is written first, then JUnit, and each only when its reporter kind was asked for.
		var exports = new (
			ReporterKind Kind,
			string Path,
			RunReportFormat Format)[]
		{
			(
				ReporterKind.Json,
				_arguments.JsonExport,
				RunReportFormat.Json
			),
			(
				ReporterKind.JUnit,
				_arguments.JUnitExport,
				RunReportFormat.JUnit
			)
		};
		foreach (var (kind, destination, format) in exports)
		{
			if (!_arguments.Reporters.Contains(kind)
				|| await WriteAsync(
					dispatcher,
					report,
					results,
					Path.GetFullPath(destination),
					format,
					cancellationToken).ConfigureAwait(false))
			{
				continue;
			}
			// The first export that cannot be written returns 2, and any later exports are
			// skipped.
			return 2;
		}

		// An interrupted run gives the interrupted code whatever its results. Otherwise a single
		// failed or errored step makes the run fail.
		return interrupted
			? ExitCodes.Interrupted
			: report.Failed + report.Errors > 0 ? ExitCodes.Failed : ExitCodes.Passed;
	}

	private async Task<bool> WriteAsync(
		IDispatcher dispatcher,
		RunReport report,
		IReadOnlyList<RunStepResult> steps,
		string path,
		RunReportFormat format,
		CancellationToken cancellationToken)
	{
		try
		{
			// A path with no directory part skips directory creation; otherwise missing parent
			// directories are created.
			var directory = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(directory))
			{
				Directory.CreateDirectory(directory);
			}

			// FileMode.Create replaces an existing report file.
			await using var file = new FileStream(
				path,
				FileMode.Create,
				FileAccess.Write,
				FileShare.None,
				4096,
				useAsync: true);
			await dispatcher.QueryAsync(
				new ExportRunReport
				{
					Started = report.Started,
					Ended = report.Ended,
					Interrupted = report.Interrupted,
					Steps = steps,
					Format = format,
					Destination = file
				},
				cancellationToken).ConfigureAwait(false);
			return true;
		}
		catch (Exception exception)
			when (exception is IOException
				or UnauthorizedAccessException)
		{
			await TellAsync(
				"Cli_Error_ReportNotWritten",
				path).ConfigureAwait(false);
			return false;
		}
	}

	/// <summary>
	/// The values fill the placeholders of the localized text, and the line goes to the error
	/// stream.
	/// </summary>
	private Task TellAsync(
		string key,
		params object[] values) =>
		_console.Error.WriteLineAsync(_text[key, values].Value);

	private async Task<bool> AcceptedAsync(
		EnvironmentRefusal? refusal)
	{
		// A null refusal means the change was accepted.
		if (refusal is not { } value)
		{
			return true;
		}

		await TellAsync(
			"Cli_Error_EnvironmentRefused",
			Refusal(value)).ConfigureAwait(false);
		return false;
	}

	/// <summary>
	/// The resource key is built from the refusal's enum name.
	/// </summary>
	private string Refusal(EnvironmentRefusal refusal) =>
		_text[
			$"Cli_EnvironmentRefusal_{refusal}"].Value;

	/// <summary>
	/// A line number is preferred over a column number; with neither, the key without a position is
	/// used.
	/// </summary>
	private string Refusal(IterationDataRefusal refusal) =>
		refusal.Line is { } line
			? _text[$"Cli_DataRefusal_{refusal.Reason}_Line",
				line].Value
			: refusal.Column is { } column
				? _text[
					$"Cli_DataRefusal_{refusal.Reason}_Column",
					column].Value
				: _text[$"Cli_DataRefusal_{refusal.Reason}"].Value;

	private static IReadOnlyList<VariableDraft> Over(
		IReadOnlyList<VariableDraft> variables,
		IReadOnlyList<KeyValuePair<string, string>> over)
	{
		// A name is matched case-sensitively. A match keeps the variable's other fields and
		// changes only its value, and an unknown name is appended. Pairs are applied in order, so
		// a name given twice keeps the later value. For example, host=a with host=b and port=1
		// gives host=b and port=1.
		var result = variables.ToList();
		foreach (var (name, value) in over)
		{
			var index = result.FindIndex(variable => string.Equals(
				variable.Name,
				name,
				StringComparison.Ordinal));
			if (index < 0)
			{
				result.Add(new VariableDraft
				{
					Name = name,
					Value = value
				});
				continue;
			}

			result[index] = result[index] with { Value = value };
		}
		return result;
	}

	private static string Unique(
		string name,
		IReadOnlyList<EnvironmentDraft> environments)
	{
		// Names are compared ignoring case. For a taken name, " (2)", " (3)" and so on are tried,
		// each added to the original trimmed name, which is cut first so that the name plus suffix
		// never exceeds the limit. For example, Dev, with dev and Dev (2) taken, becomes Dev (3).
		var basis = name[..Math.Min(name.Length, EnvironmentLimits.NameMaximumLength)].Trim();
		var chosen = basis;
		var number = 2;
		while (environments.Any(environment =>
			string.Equals(
				environment.Name,
				chosen,
				StringComparison.OrdinalIgnoreCase)))
		{
			var suffix = $" ({number})";
			chosen = basis[
				..Math.Min(basis.Length, EnvironmentLimits.NameMaximumLength - suffix.Length)]
				+ suffix;
			number++;
		}
		return chosen;
	}
}
