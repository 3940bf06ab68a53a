using System.Text.Json;
using System.Text.Json.Serialization;
using SylaZa.Application;
using SylaZa.Contracts.Runs;
using Microsoft.Extensions.Logging;
using Jalronor.Sdk.Application;
using Jalronor.Sdk.Desktop;
using Jalronor.Sdk.Infrastructure.FileSystem;
using Jalronor.Sdk.Infrastructure.FileSystem.Models;

namespace SylaZa.Infrastructure.Runs;

/// <summary>
/// JSON-backed store for saved <see cref="ScheduledRunReport"/> snapshots,
/// kept under <c>&lt;profile&gt;/runs/</c>. Each profile owns an
/// <c>index.json</c> manifest holding lightweight
/// <see cref="ScheduledRunReportSummary"/> rows (newest-first) plus every
/// report as its own file (<c>&lt;id&gt;.json</c>). Persistence routes through
/// Jalronor's <see cref="IPersistenceManager"/> so the same code runs natively
/// and under the browser sandbox.
/// </summary>
public sealed class ScheduledRunReportStore
{
    private readonly IPersistenceManager persistence;
    private readonly SemaphoreSlim gate = new(1, 1);

    public ScheduledRunReportStore(IPersistenceManager persistence)
        => this.persistence = persistence;

    /// <summary>All summaries for a profile, newest first.</summary>
    public async Task<IReadOnlyList<ScheduledRunReportSummary>> ListAsync(
        string profile, CancellationToken ct = default)
    {
        var manifest = await ReadManifestAsync(profile, ct).ConfigureAwait(false);
        // Summaries are stored in append order, not newest-first, so the order is imposed here on
        // every read.
        return manifest.Entries.OrderByDescending(s => s.RunStartedAt).ToArray();
    }

    /// <summary>The full report for <paramref name="id"/>, or <c>null</c> if it
    /// no longer exists (deleted / corrupt file).</summary>
    public async Task<ScheduledRunReport?> GetAsync(
        string profile, string id, CancellationToken ct = default)
    {
        var parsed = await persistence.FileStorage.ReadJsonAsync<ScheduledRunReport>(
            Key(profile, id), ReportOptions, ct).ConfigureAwait(false);
        // A missing or unparsable file yields null rather than an exception, so callers see a
        // deleted report and a corrupt one the same way.
        return parsed.Succeeded ? parsed.Data : null;
    }

    /// <summary>Persist a new report and add it to the manifest; returns its id.</summary>
    public async Task<string> SaveAsync(
        string profile, ScheduledRunReport report, CancellationToken ct = default)
    {
        // One gate serialises the manifest read-modify-write for every profile. Without it, two
        // concurrent saves could each read the old index, and one row would be lost. Reads do not
        // take the gate.
        await gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // The report file is written before its manifest row. If the manifest write fails, an
            // unlisted file is left behind rather than a row pointing at nothing.
            await persistence.FileStorage.WriteJsonAsync(
                Key(profile, report.Id), report, ReportOptions, ct).ConfigureAwait(false);

            var manifest = await ReadManifestAsync(profile, ct).ConfigureAwait(false);
            // Dropping any row with the same id makes a re-save replace its summary instead of
            // duplicating it.
            var kept = manifest.Entries.Where(s => s.Id != report.Id);
            manifest.Entries = kept.Append(ScheduledRunReport.Summarise(report)).ToArray();
            await WriteManifestAsync(profile, manifest, ct).ConfigureAwait(false);
            return report.Id;
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>Remove a report and its manifest row. Idempotent.</summary>
    public async Task DeleteAsync(
        string profile, string id, CancellationToken ct = default)
    {
        await gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // The file is removed first, so a stale row can briefly outlive its file. GetAsync
            // already reports that case as null.
            await persistence.FileStorage.DeleteAsync(Key(profile, id), false, ct).ConfigureAwait(false);

            var manifest = await ReadManifestAsync(profile, ct).ConfigureAwait(false);
            var kept = manifest.Entries.Where(s => s.Id != id).ToArray();
            // The index is rewritten only when a row was actually removed, so repeat deletes cause
            // no writes.
            if (kept.Length != manifest.Entries.Count)
            {
                manifest.Entries = kept;
                await WriteManifestAsync(profile, manifest, ct).ConfigureAwait(false);
            }
        }
        finally
        {
            gate.Release();
        }
    }

    private async Task<RunReportsManifest> ReadManifestAsync(string profile, CancellationToken ct)
    {
        var parsed = await persistence.FileStorage.ReadJsonAsync<RunReportsManifest>(
            ManifestKey(profile), ReportOptions, ct).ConfigureAwait(false);
        // A missing or unreadable index counts as empty. The next save rewrites it holding only
        // the new row.
        return parsed.Succeeded && parsed.Data is not null ? parsed.Data : new RunReportsManifest();
    }

    private Task WriteManifestAsync(string profile, RunReportsManifest manifest, CancellationToken ct)
        => persistence.FileStorage.WriteJsonAsync(
            ManifestKey(profile), manifest, ReportOptions, ct);

    private static PersistencePathKey ManifestKey(string profile)
        => Key(profile, "index");

    private static PersistencePathKey Key(string profile, string id)
        => PersistenceKeys.ProfilePath(profile, "runs", "{id}.json", new { id });

    private static JsonSerializerOptions ReportOptions { get; } = new(RenromexJson.Options)
    {
        WriteIndented = true,
        TypeInfoResolver = ScheduledRunReportJsonContext.Default,
    };
}

/// <summary>
/// Holds the run-report <see cref="ScheduledRunReportStore"/> across the
/// Application -> Infrastructure boundary, mirroring
/// <see cref="StorageRunHistoryStoreBinding"/>. Bind it from Blazor DI after
/// the persistence service is registered.
/// </summary>
public static class RunReportStoreBinding
{
    public static void Bind(ScheduledRunReportStore store, ILogger? logger = null)
    {
        logger?.LogInformation("Binding ScheduledRunReportStore");
        RenromexBus.Set(store);
    }

    public static void Reset()
    {
        // Clearing happens only when a store is bound, so Reset can be called repeatedly.
        if (RenromexBus.TryGet<ScheduledRunReportStore>(out _))
            RenromexBus.Clear<ScheduledRunReportStore>();
    }
}

/// <summary>
/// Source-generation metadata that lets the Blazor WASM sandbox persist
/// run reports without falling back to reflection-only JSON.
/// </summary>
[JsonSourceGenerationOptions(
    JsonSerializerDefaults.Web,
    WriteIndented = true,
    UseStringEnumConverter = true)]
[JsonSerializable(typeof(ScheduledRunReport))]
[JsonSerializable(typeof(RunReportsManifest))]
internal sealed partial class ScheduledRunReportJsonContext : JsonSerializerContext
{
}
