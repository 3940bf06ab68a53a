using System;
using System.Collections.Generic;

namespace SylaZa.Ui.Components.Runs;

/// <summary>
/// The changed run-at-startup <see cref="Schedule"/> of a parallel collection version.
/// <see cref="Version"/> is the version's current Version. <see cref="Schedule"/> is the
/// schedule to attach, or null to detach.
/// </summary>
public sealed record ScheduleChange(int Version, Guid? Schedule);

/// <summary>
/// The handoff a run-at-startup Report hands to Apiqs when it asks the host to run a
/// parallel collection: <see cref="Schedule"/> is the schedule that is running, and
/// <see cref="Started"/> is when the host started the version. Published by the Report
/// into <see cref="ScheduledReportRequests"/> and taken by Apiqs on opening the run,
/// once only, so a plain open stays manual.
/// </summary>
public sealed record ScheduledReport(Guid Schedule, DateTimeOffset Started);

/// <summary>
/// The handoff registry between a run-at-startup Report and Apiqs, keyed by the asked collection
/// version id. Asked fires once the request is registered; Take hands the request over once.
/// </summary>
public sealed class ScheduledReportRequests
{
    /// <summary>
    /// The request has been registered for the asked version id.
    /// </summary>
    public event Action<Guid>? Asked;

    /// <summary>
    /// Registers <paramref name="report"/> for <paramref name="collection"/>, then raises Asked.
    /// </summary>
    public void Ask(Guid collection, ScheduledReport report)
    {
        ArgumentNullException.ThrowIfNull(report);
        // A second Ask for the same version overwrites the first, so only the latest request is
        // handed over.
        lock (_asked) _asked[collection] = report;
        // Raised outside the lock, so a handler that calls Take straight away gets the request
        // instead of waiting on the lock. A later Ask for the same version may already have
        // replaced it.
        Asked?.Invoke(collection);
    }

    /// <summary>
    /// Hands over — and forgets — the request for <paramref name="collection"/>; null when none was
    /// asked for it.
    /// </summary>
    public ScheduledReport? Take(Guid collection)
    {
        // Remove and read happen together under the lock, so two callers can never both receive
        // the same request.
        lock (_asked) return _asked.Remove(collection, out ScheduledReport? report) ? report : null;
    }

    /// <summary>
    /// Doubles as the lock object; it is never exposed, so outside code cannot hold it.
    /// </summary>
    private readonly Dictionary<Guid, ScheduledReport> _asked = new();
}
