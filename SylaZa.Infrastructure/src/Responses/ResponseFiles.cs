using System.Linq;
using SylaZa.Application.Responses;
using SylaZa.Application.Sending;
using SylaZa.Domain.Assertions;
using SylaZa.Domain.Extraction;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Desktop.Projects;
using SylaZa.Domain.Sending;
using SylaZa.Domain.Scripts;
using SylaZa.Infrastructure.Collections;
using SylaZa.Infrastructure.Storage;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Domain.Identifiers;
using Microsoft.Extensions.Logging;

namespace SylaZa.Infrastructure.Responses;

/// <summary>The last response of every request is two files under the application's data folder.</summary>
/// <remarks>
/// <para>
/// The files are <c>responses/&lt;collection&gt;/&lt;request&gt;.json</c> and <c>responses/&lt;collection&gt;/&lt;request&gt;.body</c>:
/// the record without the bytes, and the bytes themselves.
/// </para>
/// <para>
/// The bytes are written under a temporary name in the same folder and only then moved over <c>&lt;request&gt;.body</c>.
/// Temporaries that an earlier run left behind are swept once on first use.
/// </para>
/// </remarks>
public sealed class ResponseFiles : IResponseStore
{
    /// <summary>The folder under the application's data folder that holds the responses.</summary>
    public const string FolderName = "responses";

    /// <summary>
    /// Besides naming body files, this extension is part of the sweep's search pattern, so changing
    /// it changes which temporaries are swept.
    /// </summary>
    private const string BodyExtension = ".body";

    private readonly IAppDataFolder _folder;
    private readonly TimeProvider _clock;
    private readonly ILogger<ResponseFiles> _log;
    /// <summary>
    /// The Lazy defaults to thread-safe execution-and-publication, so concurrent first callers
    /// share a single sweep task.
    /// </summary>
    private readonly Lazy<Task> _sweeping;

    /// <summary>Nothing can complete a file that was in flight when the store was last stopped, so these are swept once on first use.</summary>
    public ResponseFiles(IAppDataFolder folder, TimeProvider clock, ILogger<ResponseFiles> log)
    {
        ArgumentNullException.ThrowIfNull(folder);
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(log);
        _folder = folder;
        _clock = clock;
        _log = log;
        // Nothing is swept here; Task.Run starts only on the first read of _sweeping.Value.
        _sweeping = new Lazy<Task>(() => Task.Run(Sweep));
    }

    public Task KeepAsync(SavedProjectId collection, RequestId request, KeptResponse response, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(response);

        // The temporary is in the target's own folder, so the rename never crosses a volume.
        _ = _sweeping.Value;
        return Task.Run(async () =>
        {
            // The body path is <data>/responses/<collection>/<request>.body, and its folder is
            // created before anything is written into it.
            string body = BodyOf(collection, request);
            Directory.CreateDirectory(Path.GetDirectoryName(body)!);
            // This fixed temporary name is cleaned up by the finally below, not by Sweep, whose
            // pattern targets the GUID-suffixed names from ReceiveBodyAsync.
            string temporary = $"{body}.tmp";
            try
            {
                await File.WriteAllBytesAsync(temporary, response.Body, cancellationToken).ConfigureAwait(false);
                // The overwrite flag replaces an earlier body in one rename, so readers see either
                // the old bytes or the new ones, never a partly written file.
                File.Move(temporary, body, true);
            }
            finally
            {
                // After a successful move the temporary is gone and File.Delete on a missing file
                // does nothing; after a failed write or move it removes the partial file.
                File.Delete(temporary);
            }

            // The record is written only after the body is in place. If the body fails, the
            // earlier record is left paired with the earlier body.
            await FileOf(collection, request).WriteAsync(RecordOf(response), cancellationToken).ConfigureAwait(false);
        }, cancellationToken);
    }

    public async Task<IIncomingBody> ReceiveBodyAsync(SavedProjectId collection, RequestId request, CancellationToken cancellationToken)
    {
        // The sweep deletes files named like the one handed out here, so it has to be done before a body is received.
        await _sweeping.Value.WaitAsync(cancellationToken).ConfigureAwait(false);
        // The GUID keeps concurrent receptions for the same request apart, and the resulting name
        // '<request>.body.<guid>.tmp' is exactly what Sweep deletes.
        return await Task.Run<IIncomingBody>(() => new IncomingBodyFile($"{BodyOf(collection, request)}.{Guid.NewGuid():N}.tmp"),
            cancellationToken).ConfigureAwait(false);
    }

    public Task KeepAsync(SavedProjectId collection, RequestId request, KeptResponse response, IIncomingBody body, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(response);
        // Only bodies obtained from ReceiveBodyAsync on this store type are accepted; any other
        // implementation is refused before anything is touched.
        if (body is not IncomingBodyFile incoming) throw new ArgumentException("The body was not received through these files.", nameof(body));

        return Task.Run(async () =>
        {
            // As in the other overload, the body goes into place first and the record follows.
            await incoming.TakeThePlaceOfAsync(BodyOf(collection, request)).ConfigureAwait(false);
            await FileOf(collection, request).WriteAsync(RecordOf(response), cancellationToken).ConfigureAwait(false);
        }, cancellationToken);
    }

    public Task<KeptResponse?> ReadAsync(SavedProjectId collection, RequestId request, CancellationToken cancellationToken)
    {
        _ = _sweeping.Value;
        return Task.Run(async () =>
        {
            DesktopJsonReading<ResponseRecord> reading = await FileOf(collection, request).ReadAsync(cancellationToken).ConfigureAwait(false);
            // A reading with no Id counts as no kept response, and the body is not opened.
            if (reading.Value.Id is not { } id) return null;

            byte[] body;
            // If the record exists but its body file or folder is missing, the pair is treated as
            // absent. Other read errors propagate to the caller.
            try { body = await FirstBytesAsync(BodyOf(collection, request), reading.Value.ShownSize, cancellationToken).ConfigureAwait(false); }
            catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException) { return null; }

            return ToDomain(reading.Value, body);
        }, cancellationToken);
    }

    public Task<Stream?> ReadBodyAsync(SavedProjectId collection, RequestId request, CancellationToken cancellationToken) =>
        Task.Run(() =>
        {
            try
            {
                // The caller owns and must dispose the returned stream. The share flags let a new
                // KeepAsync or a Forget proceed while the stream is open.
                return (Stream?)new FileStream(BodyOf(collection, request), FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, 81_920,
                    FileOptions.SequentialScan | FileOptions.Asynchronous);
            }
            catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException) { return null; }
        }, cancellationToken);

    public Task ForgetAsync(SavedProjectId collection, RequestId request, CancellationToken cancellationToken) =>
        Task.Run(() => Forget(collection, request), cancellationToken);

    public Task ForgetAsync(SavedProjectId collection, IReadOnlyCollection<RequestId> requests, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(requests);
        return Task.Run(() =>
        {
            foreach (RequestId request in requests)
            {
                // Cancellation is checked between requests, so pairs deleted before it stay
                // deleted.
                cancellationToken.ThrowIfCancellationRequested();
                Forget(collection, request);
            }
        }, cancellationToken);
    }

    public Task ForgetAsync(SavedProjectId collection, CancellationToken cancellationToken) =>
        Task.Run(() =>
        {
            // Deleting the folder recursively also removes any receive temporaries under it. A
            // failure is logged and the task still completes normally.
            string folder = Path.Combine(_folder.Path, FolderName, Identifier.ToCanonicalString(collection));
            try { if (Directory.Exists(folder)) Directory.Delete(folder, true); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { ResponseFilesLog.Undeleted(_log, folder, e); }
        }, cancellationToken);

    private void Forget(SavedProjectId collection, RequestId request)
    {
        // NameOf gives a name relative to the data folder, so it is combined with the folder path
        // here, whereas BodyOf already returns a full path.
        Delete(Path.Combine(_folder.Path, NameOf(collection, request)));
        Delete(BodyOf(collection, request));
    }

    private void Delete(string path)
    {
        // File.Delete ignores a missing file, a missing directory is silently ignored, and IO or
        // access errors are logged so one failure does not stop the others.
        try { File.Delete(path); }
        catch (DirectoryNotFoundException) { }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { ResponseFilesLog.Undeleted(_log, path, e); }
    }

    private void Sweep()
    {
        string folder = Path.Combine(_folder.Path, FolderName);
        try
        {
            if (!Directory.Exists(folder)) return;
            // The search spans every collection folder. Delete logs each file it cannot remove and
            // carries on with the rest.
            foreach (string abandoned in Directory.EnumerateFiles(folder, $"*{BodyExtension}.*.tmp", SearchOption.AllDirectories)) Delete(abandoned);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { ResponseFilesLog.Undeleted(_log, folder, e); }
    }

    /// Reads no more of the body than the record says was shown, and at most 10 MiB when it says nothing. FileShare.Delete keeps a
    /// Forget or a Sweep on the pair from being refused while the body is being read.
    private static async Task<byte[]> FirstBytesAsync(string path, long? shown, CancellationToken cancellationToken)
    {
        // A buffer size of 1 disables FileStream's own buffering, since the whole read goes
        // straight into one array.
        FileStream stream = new(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, bufferSize: 1, FileOptions.Asynchronous);
        await using (stream.ConfigureAwait(false))
        {
            // For example, a 5,000-byte file with ShownSize 3,000 gives 3,000 bytes, and a
            // 2,000-byte file with the same ShownSize gives 2,000. With no ShownSize the file
            // length is capped at DefaultMaximumBodyBytes.
            byte[] bytes = new byte[Math.Min(stream.Length, shown ?? SendOptions.DefaultMaximumBodyBytes)];
            // ReadExactlyAsync either fills the whole array or throws; it never returns a shorter
            // body.
            await stream.ReadExactlyAsync(bytes, cancellationToken).ConfigureAwait(false);
            return bytes;
        }
    }

    /// <summary>
    /// A fresh JSON file wrapper is built on each call over the relative name from NameOf. The
    /// predicate passed in accepts any non-null value.
    /// </summary>
    private DesktopJsonFile<ResponseRecord> FileOf(SavedProjectId collection, RequestId request) =>
        new(_folder, NameOf(collection, request), StoredJsonContext.Default.ResponseRecord, ResponseRecord.None,
            _clock, _log, value => value is not null, null);

    /// <summary>
    /// The body lives in the same folder as its '.json' record and shares the same canonical
    /// request name.
    /// </summary>
    private string BodyOf(SavedProjectId collection, RequestId request) =>
        Path.Combine(_folder.Path, FolderName, Identifier.ToCanonicalString(collection), $"{Identifier.ToCanonicalString(request)}{BodyExtension}");

    private static string NameOf(SavedProjectId collection, RequestId request) =>
        Path.Combine(FolderName, Identifier.ToCanonicalString(collection), $"{Identifier.ToCanonicalString(request)}.json");

    internal static ResponseRecord RecordOf(KeptResponse response)
    {
        ResponseRecord record = new()
        {
            Id = response.Id,
            ReceivedAt = response.ReceivedAt,
            Method = response.Method,
            Address = response.Address,
            StatusCode = response.StatusCode,
            ReasonPhrase = response.ReasonPhrase,
        };
        // Headers are copied into their own array, so the record does not hold on to the domain
        // list.
        record.Headers = response.Headers.Select(header => new ResponseHeaderRecord { Name = header.Name, Value = header.Value }).ToArray();
        record.ContentType = response.ContentType;
        record.Duration = response.Duration;
        record.Size = response.Size;

        // How much of the body was kept when the record was written; 'ReadAsync' reads no more than this.
        record.ShownSize = response.Body.Length;
        record.Truncated = response.Truncated;
        record.CertificateUnchecked = response.CertificateUnchecked;
        // Enum values are stored as camel-cased names, and Read maps them back through Known. An
        // empty SchemaErrors list is written as null, and Read treats null as none.
        record.Assertions = response.Assertions.Select(result => new AssertionResultRecord
        {
            Assertion = CollectionContentFile.RecordOf(result.Assertion),
            Passed = result.Passed,
            Failure = result.Failure is { } failure ? CollectionContentFile.Camel(failure.ToString()) : null,
            Actual = result.Actual,
            Message = result.Message,
            SchemaErrors = result.SchemaErrors.Count == 0 ? null : result.SchemaErrors.Select(error => new SchemaErrorRecord
            {
                Path = error.Path, Kind = CollectionContentFile.Camel(error.Kind.ToString()), Subjects = error.Subjects.ToArray(),
                Received = error.Received, Message = error.Message,
            }).ToArray(),
        }).ToArray();
        record.Extractions = response.Extractions.Select(kept => new KeptExtractionRecord
        {
            Extraction = CollectionContentFile.RecordOf(kept.Extraction),
            Saved = kept.Saved,

            // A secret's value is never written to disk; it comes back empty.
            Value = kept.Secret ? null : kept.Value,
            Secret = kept.Secret,
            SavedIn = kept.SavedIn is { } destination ? CollectionContentFile.Camel(destination.ToString()) : null,
            EnvironmentName = kept.EnvironmentName,
            Failure = kept.Failure is { } failure ? CollectionContentFile.Camel(failure.ToString()) : null,
        }).ToArray();
        record.Visualization = response.Visualization is { } visualization ? new VisualizationRecord { Template = visualization.Template, Data = visualization.Data } : null;
        return record;
    }

    internal static KeptResponse? ToDomain(ResponseRecord record, byte[] body)
    {
        // Any field that Read rejects makes the whole response unreadable rather than partly
        // filled.
        if (Read(record) is not { } parsed) return null;
        (IReadOnlyList<HttpHeader> headers, IReadOnlyList<AssertionResult> assertions, IReadOnlyList<KeptExtraction> extractions) = parsed;

        // Read does not check Id, so callers must pass a record whose Id is set; ReadAsync checks
        // this before calling.
        return new KeptResponse
        {
            Id = record.Id!.Value,
            ReceivedAt = record.ReceivedAt,
            Method = record.Method!,
            Address = record.Address!,
            StatusCode = record.StatusCode,
            ReasonPhrase = record.ReasonPhrase!,
            Headers = headers,
            ContentType = record.ContentType,
            Duration = record.Duration,
            Size = record.Size,
            Body = body,
            Truncated = record.Truncated,
            CertificateUnchecked = record.CertificateUnchecked,
            Assertions = assertions,
            Extractions = extractions,
            Visualization = record.Visualization is { Template: { } template, Data: { } data } ? new Visualization { Template = template, Data = data } : null,
        };
    }

    /// A value that no name in the domain or the collections file understands was not written by this build, and the record is treated as unreadable.
    internal static (IReadOnlyList<HttpHeader> Headers, IReadOnlyList<AssertionResult> Assertions, IReadOnlyList<KeptExtraction> Extractions)? Read(ResponseRecord? record)
    {
        // These fields are required. Extractions and each assertion's SchemaErrors are optional
        // and are checked further down.
        if (record is null || record.Method is null || record.Address is null || record.ReasonPhrase is null || record.Headers is not { } headerRecords || record.Assertions is not { } assertionRecords)
            return null;

        List<HttpHeader> headers = new(headerRecords.Length);
        foreach (ResponseHeaderRecord header in headerRecords)
        {
            // A single null header, name or value rejects the whole record.
            if (header is null || header.Name is null || header.Value is null) return null;
            headers.Add(new HttpHeader(header.Name, header.Value));
        }

        List<AssertionResult> assertions = new(assertionRecords.Length);
        foreach (AssertionResultRecord result in assertionRecords)
        {
            if (result is not { Assertion: { } assertionRecord }) return null;
            // The assertion is parsed by the collection file's reader as a one-element list, and
            // it must come back as exactly one assertion.
            if (CollectionContentFile.Read([assertionRecord]) is not { Count: 1 } parsedAssertions) return null;
            AssertionFailure? failure = null;
            if (result.Failure is { } failureName)
            {
                // A failure name that this build does not know rejects the record instead of being
                // dropped.
                if (CollectionContentFile.Known<AssertionFailure>(failureName) is not { } known) return null;
                failure = known;
            }

            // A missing SchemaErrors array is read as an empty one.
            if (Read(result.SchemaErrors ?? []) is not { } schemaErrors) return null;
            assertions.Add(new AssertionResult
            {
                Assertion = parsedAssertions[0], Passed = result.Passed, Actual = result.Actual, Failure = failure, Message = result.Message, SchemaErrors = schemaErrors,
            });
        }

        // Records written before 'Extractions' existed come back as absent, and as empty when nothing was captured, and mean no captures at all rather than an unreadable record.
        if (Read(record.Extractions ?? []) is not { } extractions) return null;

        return (headers, assertions, extractions);
    }

    private static List<AssertionSchemaError>? Read(SchemaErrorRecord[] records)
    {
        List<AssertionSchemaError> errors = new(records.Length);
        foreach (SchemaErrorRecord record in records)
        {
            // Subjects is optional and defaults to empty; Received may stay null.
            if (record is not { Path: not null, Kind: not null, Message: not null }) return null;
            if (CollectionContentFile.Known<SchemaErrorKind>(record.Kind) is not { } kind) return null;
            errors.Add(new AssertionSchemaError { Path = record.Path, Kind = kind, Subjects = record.Subjects ?? [], Received = record.Received, Message = record.Message });
        }

        return errors;
    }

    private static List<KeptExtraction>? Read(KeptExtractionRecord[] records)
    {
        List<KeptExtraction> extractions = new(records.Length);
        foreach (KeptExtractionRecord record in records)
        {
            // The null-conditional also rejects a null element in the array.
            if (record?.Extraction is not { } extraction) return null;
            if (CollectionContentFile.Read([extraction]) is not { Count: 1 } parsedExtractions) return null;
            ExtractionDestination? savedIn = null;
            if (record.SavedIn is { } destinationName)
            {
                // Destination and failure names follow the same rule as assertion failures: an
                // unknown name rejects the record.
                if (CollectionContentFile.Known<ExtractionDestination>(destinationName) is not { } destination) return null;
                savedIn = destination;
            }

            ExtractionFailure? failure = null;
            if (record.Failure is { } failureName)
            {
                if (CollectionContentFile.Known<ExtractionFailure>(failureName) is not { } known) return null;
                failure = known;
            }

            extractions.Add(new KeptExtraction
            {
                Extraction = parsedExtractions[0],
                Saved = record.Saved,
                Value = record.Secret ? null : record.Value,
                Secret = record.Secret,
                SavedIn = savedIn,
                EnvironmentName = record.EnvironmentName,
                Failure = failure,
            });
        }

        // An empty array gives an empty list, which means no captures.
        return extractions;
    }
}
