using System.Diagnostics.CodeAnalysis;
using SylaZa.Contracts.Runs;
using Dx = Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Application;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Application.Handlers;
using SylaZa.Domain.Runs;
using SylaZa.Contracts;

namespace SylaZa.Application.Runs;

/// <summary>Exports a historical run as a JSON archive or JUnit XML, from its steps (query).</summary>
/// <remarks>
/// The steps come from the retained run when <see cref="RunId"/> names one, otherwise
/// from <see cref="Steps"/>. The destination stream is the caller’s; the handler does
/// not dispose it.
/// </remarks>
public sealed record ExportRunReport : IQuery
{
    /// <summary>The run’s start instant.</summary>
    public required DateTimeOffset Started { get; init; }

    /// <summary>The run’s end, if it has one.</summary>
    public DateTimeOffset? Ended { get; init; }

    /// <summary>Whether the user stopped the run before the last step.</summary>
    public bool Interrupted { get; init; }

    /// <summary>The run’s step trail as the caller has it; ignored when <see cref="RunId"/> names a run.</summary>
    public IReadOnlyList<RunStepResult> Steps { get; init; } = Array.Empty<RunStepResult>();

    /// <summary>A finished run retained by the host to serve the steps itself; wins over <see cref="Steps"/> when set.</summary>
    public Guid? RunId { get; init; }

    /// <summary>The archive format: JSON (the full trail) or JUnit XML (one test case per step).</summary>
    public required RunReportFormat Format { get; init; }

    /// <summary>Where the archive is written — the caller’s writeable stream; the handler does not dispose it.</summary>
    public required Stream Destination { get; init; }
}

/// <summary>The <see cref="ExportRunReport"/> handler (lives in the Application).</summary>
internal sealed class ExportRunReportHandler : IQueryHandler<ExportRunReport>
{
    private readonly IRunReportWriter _writer;
    private readonly RunRecords _records;

    public ExportRunReportHandler(IRunReportWriter writer, RunRecords records)
    {
        ArgumentNullException.ThrowIfNull(writer);
        ArgumentNullException.ThrowIfNull(records);
        _writer = writer;
        _records = records;
    }

    /// <summary>
    /// The writer's task is returned as is; the destination stream stays open for the caller to
    /// dispose after awaiting.
    /// </summary>
    public Task HandleAsync(ExportRunReport query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        // When RunId is set the retained run's steps are read from frame 0, so the whole trail is
        // exported and the caller's Steps are ignored, even if they differ or are empty.
        var source = query.RunId is { } runId ? _records.StepsOf(runId, 0) : query.Steps;
        // Ended, Interrupted and Started always come from the query, even when the steps come from
        // a retained run.
        var report = new RunReport
        {
            Started = query.Started,
            Ended = query.Ended,
            Interrupted = query.Interrupted,
            Steps = [.. source.Select(RunTranslation.ToDomain)],
        };
        // Any format other than JUnit falls through to JSON, so a newly added format value
        // would be written as JSON until it gets its own branch.
        return query.Format == RunReportFormat.JUnit
            ? _writer.WriteJUnitAsync(report, query.Destination, cancellationToken)
            : _writer.WriteJsonAsync(report, query.Destination, cancellationToken);
    }
}
