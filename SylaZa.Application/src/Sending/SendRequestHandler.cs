/*
 * Handles a send command by running the request's inherited and own pre-request scripts while the
 * outgoing request is assembled. It then sends the request, stores received cookies, evaluates
 * assertions and extractions, runs test scripts, keeps the response and records history, and
 * returns an answer with known secrets masked. Scripts may send other saved requests through a
 * chain: RunSavedAsync re-enters SendAsync one level deeper. Only the top-level send, at depth 0,
 * uses the run's readings, opens an incoming body and writes history. Secrets gathered from
 * assembly, Basic credentials, scripts and saved extractions are merged and used to mask
 * everything returned.
 */
using SylaZa.Application.Assertions;
using SylaZa.Application.Cookies;
using SylaZa.Application.Extraction;
using SylaZa.Application.History;
using SylaZa.Application.Requests;
using SylaZa.Application.Responses;
using SylaZa.Application.Scripts;
using SylaZa.Contracts.Assertions;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Scripts;
using SylaZa.Contracts.Sending;
using SylaZa.Application.Schemas;
using SylaZa.Domain.Assertions;
using SylaZa.Domain.Cookies;
using SylaZa.Domain.Environments;
using SylaZa.Domain.History;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Sending;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Sending;

/// <summary>Translates the client's request, sends it, and answers.</summary>
internal sealed class SendRequestHandler : ICommandHandler<SendRequest, SendAnswer>
{
    private readonly IHttpSender _sender;
    private readonly OutgoingAssembly _assembly;
    private readonly AssertionEvaluation _assertions;
    private readonly ExtractionReading _extractions;
    private readonly ExtractionSaving _saving;
    private readonly TimeProvider _clock;
    private readonly CookieJars _cookies;
    private readonly KeptResponses _kept;
    private readonly ICollectionContentRepository _contents;
    /// <summary>
    /// Used both for recording history and, through ExtractionSaving, for saving extracted values.
    /// </summary>
    private readonly IDispatcher _dispatcher;
    private readonly ScriptRunner _scripts;
    /// <summary>
    /// Not used directly here; it is handed to every SendReadings the handler creates, together
    /// with the contents repository and project secrets.
    /// </summary>
    private readonly Jalronor.Sdk.Desktop.Storage.ISecretStore _store;
    private readonly SavedProjectSecrets _secrets;
    private readonly ResponseBodies _bodies;

    /// <summary>Assembles a <c>SendRequestHandler</c>.</summary>
    public SendRequestHandler(IHttpSender sender, OutgoingAssembly assembly, IJsonPathReader reader, IXPathReader xml, IJsonSchemaValidator schemas, TimeProvider clock, CookieJars cookies, KeptResponses kept, ICollectionContentRepository contents, IDispatcher dispatcher, ScriptRunner scripts, Jalronor.Sdk.Desktop.Storage.ISecretStore store, SavedProjectSecrets secrets, ResponseBodies bodies)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _secrets = secrets ?? throw new ArgumentNullException(nameof(secrets));
        _bodies = bodies ?? throw new ArgumentNullException(nameof(bodies));
        _sender = sender ?? throw new ArgumentNullException(nameof(sender));
        _assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
        // The readers are only checked and used to build the evaluators below; none of them is
        // kept as a field.
        ArgumentNullException.ThrowIfNull(reader);
        ArgumentNullException.ThrowIfNull(xml);
        ArgumentNullException.ThrowIfNull(schemas);
        _assertions = new AssertionEvaluation(reader, xml, schemas);
        _extractions = new ExtractionReading(reader);
        _saving = new ExtractionSaving(dispatcher ?? throw new ArgumentNullException(nameof(dispatcher)));
        _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        _cookies = cookies ?? throw new ArgumentNullException(nameof(cookies));
        _kept = kept ?? throw new ArgumentNullException(nameof(kept));
        _contents = contents ?? throw new ArgumentNullException(nameof(contents));
        _dispatcher = dispatcher;
        _scripts = scripts ?? throw new ArgumentNullException(nameof(scripts));
    }

    public async Task<SendAnswer> HandleAsync(SendRequest command, CancellationToken cancellationToken)
    {
        // The draft is checked here because SendAsync reads its scripts before anything else would
        // reject it.
        ArgumentNullException.ThrowIfNull(command);
        ArgumentNullException.ThrowIfNull(command.Draft);

        // A command from outside is always depth 0; only sends started by scripts through the
        // chain run deeper.
        var sent = await SendAsync(command, 0, cancellationToken).ConfigureAwait(false);
        return sent.Answer;
    }

    /// <summary>Sends a request saved in the collection, on behalf of a script.</summary>
    private async Task<ChainedSend> RunSavedAsync(Guid collection, Guid request, int depth, SendReadings readings, CancellationToken cancellationToken)
    {
        // Looks the saved request up through the caller's readings; the chained send itself builds
        // fresh readings in SendAsync.
        var content = await readings.Contents.ReadAsync(new SavedProjectId(collection), cancellationToken).ConfigureAwait(false);
        var sent = content.Content?.Requests.FirstOrDefault(each => each.Id.Value == request);
        if (sent is null)
        {
            // Missing collection content or an unknown request id becomes an Invalid address
            // refusal instead of an exception, so the calling script gets an answer.
            return new ChainedSend { Answer = SendAnswer.Refused(AddressRefusal.Invalid) };
        }

        // The saved draft becomes a new command that keeps the collection and request ids, so its
        // own inherited scripts, cookies and chain apply at depth + 1.
        return await SendAsync(new SendRequest(SavedDrafts.Of(sent)) { CollectionId = collection, RequestId = request }, depth, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>The send itself — the answer, and the response a script reads.</summary>
    private async Task<ChainedSend> SendAsync(SendRequest command, int depth, CancellationToken cancellationToken)
    {
        // Only the top-level send reuses the run's readings; a chained send gets its own.
        var readings = depth == 0 ? command.InRun?.Readings : null;
        readings ??= new SendReadings(_contents, _store, _secrets);

        var inherited = await _scripts.AroundAsync(command.CollectionId, command.RequestId, readings, cancellationToken).ConfigureAwait(false);
        // Written drops blank scripts. For example, a collection pre-request script, a blank
        // folder script and a request script give two entries, collection first.
        var scripts = Written(inherited, scope => scope.PreRequestScript, command.Draft.PreRequestScript);
        var tests = Written(inherited, scope => scope.TestScript, command.Draft.TestScript);

        // A chain exists only for requests in a collection, because RunSavedAsync looks requests
        // up by that collection. Each Run call captures depth + 1 and this send's readings.
        var chain = command.CollectionId is { } collectionOfTheChain
            ? new ScriptChain
            {
                Depth = depth,
                Run = (request, cancelling) => RunSavedAsync(collectionOfTheChain, request, depth + 1, readings, cancelling),
            }
            : null;
        var inRun = depth == 0 ? command.InRun : null;
        // Scripts are started even with no written script when sending inside a run, so the run's
        // variables and data reach assembly.
        var execution = scripts.Count > 0 || tests.Count > 0 || inRun is not null
            ? _scripts.Start(
                command.CollectionId,
                command.RequestId,
                null,
                chain,
                await InfoAsync(command, inRun, readings, cancellationToken).ConfigureAwait(false),
                inRun?.Variables.Values,
                inRun?.Data,
                readings)
            : null;
        // Because && binds before ||, there is no hook when execution is null, or when there are
        // no pre-request scripts and no run. Otherwise the hook runs the pre-request scripts on
        // the substituted draft.
        var afterChange = execution is null || scripts.Count <= 0 && inRun is null
            ? null
            : new Func<RequestDraft, CancellationToken, Task<(RequestDraft? Draft, SendAnswer? Answer)>>(async (substituted, cancelling) =>
            {
                var (changed, problem, origin) = await execution
                    .RunBeforeAsync(scripts, substituted, cancelling)
                    .ConfigureAwait(false);
                if (problem is null)
                {
                    return (changed, null);
                }

                // On a script problem, the message and console are masked with the script's
                // secrets, and no draft is returned, so assembly ends in this refusal.
                var known = execution.Secrets.ToArray();
                return (
                    null,
                    SendAnswer.ScriptRefused(new ScriptRefusal
                    {
                        Problem = ScriptExecution.Hidden(problem, known),
                        Console = execution.Console(known),
                        Origin = origin,
                    }));
            });
        // The script execution is passed only together with the hook, so assembly never sees one
        // without the other.
        var assembled = await _assembly.AssembleAsync(command.Draft, command.CollectionId, command.RequestId, markSecrets: false, afterChange, afterChange is null ? null : execution!.Value, inRun?.Data, readings, cancellationToken).ConfigureAwait(false);
        // Variables changed by pre-request scripts are saved before the send, so the flag is
        // reported even when assembly refused.
        var variablesChanged = execution is not null && await execution.SaveAsync().ConfigureAwait(false);
        var outgoing = assembled.Request;
        // A null request means assembly refused, whether for the address, a file or a script; the
        // refusal answer still carries the script's secrets for a chain.
        if (outgoing is null)
        {
            return new ChainedSend
            {
                Answer = assembled.Refused with { VariablesChanged = variablesChanged },
                Secrets = (execution?.Secrets ?? []).ToArray(),
            };
        }

        // Chained sends never receive into a kept body; IncomingAsync also returns null for
        // unsaved requests or on file errors.
        var incoming = depth == 0
            ? await IncomingAsync(command, cancellationToken).ConfigureAwait(false)
            : null;

        // Becomes true once the incoming body is handed to the kept responses; the finally block
        // disposes the body only while this is still false.
        var keptSoFar = false;
        ChainedSend? result = null;
        try
        {
        var outcome = await _sender.SendAsync(
            outgoing,
            new SendTransfer
            {
                Body = incoming?.Content,
                Progress = command.Progress,
            },
            cancellationToken).ConfigureAwait(false);
        // A file the request could not send ends the send. A changed file wins over the reason
        // from the sender, whose FileRefusal is then expected to be set.
        var refusedFile = outcome.RefusedFile;
        if (refusedFile is not null)
        {
            result = new ChainedSend
            {
                Answer = SendAnswer.FileRefused(
                    refusedFile,
                    outcome.FileChanged ? FileRefusalReason.Changed : OutgoingAssembly.Reason(outcome.FileRefusal!.Value)),
                Outgoing = outgoing,
            };
        }
        else
        {
        // Cookies are stored with CancellationToken.None, so a cancellation after the response
        // arrived does not skip saving them.
        if (command.CollectionId is { } storedIn && outcome.Cookies.Count > 0)
        {
            await _cookies
                .ReceiveAsync(new SavedProjectId(storedIn), outcome.Cookies, CancellationToken.None)
                .ConfigureAwait(false);
        }

        var known = new List<string>(assembled.Secrets);
        // The Basic credential is added in its Base64 form, as it appears in the header, so an
        // echoed Authorization value is masked too.
        known.AddRange(BasicCredentialOf(assembled.Basic));
        known.AddRange(execution?.Secrets ?? []);
        IReadOnlyList<string> hostKnown = known;

        var response = outcome.Response;
        // No response means the exchange failed. The failure goes into history at top level, and
        // the answer carries the saved-variables flag.
        if (response is null)
        {
            if (depth == 0)
            {
                Recorded(inRun, await RecordAsync(command, hostKnown, readings, failure: outcome.Failure).ConfigureAwait(false));
            }

            result = new ChainedSend
            {
                Answer = SendAnswer.Failed(FailureTranslation.ToContract(outcome.Failure)) with { VariablesChanged = variablesChanged },
                Outgoing = outgoing,
                Secrets = hostKnown,
            };
        }
        else
        {
        // Assertions and extractions come from the assembled draft, which holds any pre-request
        // script changes, not from the command's draft.
        var assertions = _assertions.Evaluate(AssertionTranslation.ToDomain(assembled.Draft.Assertions), response);
        var extractions = await _saving.SaveAsync(command.CollectionId, _extractions.Read(Extraction.ExtractionTranslation.ToDomain(assembled.Draft.Extractions), response)).ConfigureAwait(false);
        // Saved extractions change collection content, so the readings drop what they hold and
        // later reads see the new values.
        if (extractions.Extractions.Count > 0)
        {
            readings.Forget();
        }

        if (execution is not null && tests.Count > 0)
        {
            // Tests run only when there are tests; their variable changes are saved too and OR'd
            // into the flag, so a change from either phase is reported.
            await execution.RunAfterAsync(tests, response, assembled.Draft, cancellationToken).ConfigureAwait(false);
            variablesChanged |= await execution.SaveAsync().ConfigureAwait(false);
        }

        var stored = extractions.Secrets;
        var scriptHidden = execution?.Secrets ?? [];
        var replaced = 0;
        // Concatenates the three secret lists in order, with duplicates kept. For example, 2 host,
        // 1 stored and 3 script secrets give an array of 6.
        var merged = new string[hostKnown.Count + stored.Count + scriptHidden.Count];
        foreach (var each in hostKnown)
        {
            merged[replaced++] = each;
        }

        foreach (var each in stored)
        {
            merged[replaced++] = each;
        }

        foreach (var each in scriptHidden)
        {
            merged[replaced++] = each;
        }

        hostKnown = merged;
        // The visualization is produced with the full merged list, so extracted secrets are masked
        // in it as well.
        var visualization = execution?.Visualized(hostKnown);

        // Each kept response gets a new id and the current time from the injected clock.
        var kept = KeptResponse.Of(
            Guid.NewGuid(),
            _clock.GetUtcNow(),
            outgoing.Method,
            outgoing.Address,
            response,
            assertions,
            extractions.Extractions,
            hostKnown) with { Visualization = visualization };
        Guid? keptId = null;
        // Keeping needs a saved request and an opened body; handing the body over here transfers
        // its disposal to the kept responses.
        if (command.CollectionId is { } kept_collection && command.RequestId is { } kept_request && incoming is not null)
        {
            _kept.Keep(new SavedProjectId(kept_collection), new RequestId(kept_request), kept, incoming);
            keptSoFar = true;
            keptId = kept.Id;
        }

        if (depth == 0)
        {
            // History holds the kept response with the merged secrets, and the run is told which
            // entry was written.
            Recorded(inRun, await RecordAsync(command, hostKnown, readings, response: kept).ConfigureAwait(false));
        }

        // The with expression copies the translated response, so the assignments below change only
        // this copy.
        var recorded = ResponseTranslation.ToContract(response, _bodies, kept.Id) with { };
        recorded.Assertions = assertions.Select(AssertionTranslation.ToContract).ToArray();
        recorded.Extractions = extractions.Extractions.Select(ExtractionTranslation.ToContract).ToArray();
        // Cookies are read from the response as of the current time.
        recorded.Cookies = Domain.Cookies.CookieJar
            .Read(response.Cookies, _clock.GetUtcNow())
            .Select(CookieTranslation.ToContract)
            .ToArray();
        recorded.KeptId = keptId;
        // Tests and console output are masked with every known secret before leaving the handler.
        recorded.Tests = execution?.Tests(hostKnown) ?? [];
        recorded.Console = execution?.Console(hostKnown) ?? [];
        recorded.Visualization = VisualizationTranslation.ToContract(visualization);
        var answered = SendAnswer.Received(ResponseTranslation.Counted(recorded)) with { VariablesChanged = variablesChanged };
        result = new ChainedSend
        {
            Answer = answered,
            Response = Hidden(response, hostKnown),
            Outgoing = outgoing,
            Secrets = hostKnown,
        };
        }
        }
        }
        finally
        {
            // A body handed to the kept responses is theirs to release.
            if (incoming is not null && !keptSoFar)
            {
                await incoming.DisposeAsync().ConfigureAwait(false);
            }
        }

        // Every branch inside the try assigns result; if an exception escapes, the finally still
        // runs and the exception propagates.
        return result!;
    }

    /// <summary>A copy of the response with the known secrets masked in its headers and body.</summary>
    private static ReceivedResponse Hidden(ReceivedResponse response, IReadOnlyList<string> secrets)
    {
        // The with copy is shallow, so headers and body are replaced rather than edited, leaving
        // the original response untouched for keeping.
        var hidden = response with { };
        hidden.Headers =
        [
            .. response.Headers.Select(header => header with
            {
                Value = Domain.Scripts.ScriptRules.Hidden(header.Value, secrets),
            }),
        ];
        // The body is read as UTF-8 text so secrets can be masked, then written back as UTF-8
        // bytes.
        hidden.Body = System.Text.Encoding.UTF8.GetBytes(Domain.Scripts.ScriptRules.Hidden(
            System.Text.Encoding.UTF8.GetString(response.Body.Span),
            secrets));
        return hidden;
    }

    /// <summary>
    /// The body offered for the request's response, or <c>null</c> when the request is not
    /// saved in a collection or the body could not be opened.
    /// </summary>
    private async Task<IIncomingBody?> IncomingAsync(SendRequest command, CancellationToken cancellationToken)
    {
        // Both the collection id and the request id must be set; either one alone yields no body.
        if (command is not { CollectionId: { } collection, RequestId: { } request })
        {
            return null;
        }

        try
        {
            // Only I/O and access failures are swallowed, and the send then goes on without a kept
            // body; any other exception propagates.
            return await _kept.ReceiveBodyAsync(new SavedProjectId(collection), new RequestId(request), cancellationToken).ConfigureAwait(false);
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>
    /// What a script knows about this send — the request's own name, and, on the first
    /// send of a run, the run position and its size.
    /// </summary>
    private static async Task<ScriptInfo> InfoAsync(SendRequest command, SendingInRun? run, SendReadings readings, CancellationToken cancellationToken)
    {
        // Run details take precedence; the handler passes a run only at depth 0, so chained sends
        // look their name up instead.
        if (run is not null)
        {
            return new ScriptInfo { Iteration = run.Iteration, IterationCount = run.IterationCount, RequestName = run.RequestName };
        }

        if (command is not { CollectionId: { } collection, RequestId: { } request })
        {
            return new ScriptInfo();
        }

        var content = await readings.Contents.ReadAsync(new SavedProjectId(collection), cancellationToken).ConfigureAwait(false);
        // An unknown request or missing content gives an empty name, not null.
        return new ScriptInfo { RequestName = content.Content?.Requests.FirstOrDefault(each => each.Id.Value == request)?.Name ?? string.Empty };
    }

    /// <summary>
    /// Keeps the request's history when the request is stored in a collection — the
    /// draft with which it was actually sent, the response it got or the failure it
    /// did not, and the environment that was active. Names the entry kept.
    /// </summary>
    private async Task<Guid?> RecordAsync(SendRequest command, IReadOnlyList<string> secrets, SendReadings readings, KeptResponse? response = null, Domain.Sending.SendFailure? failure = null)
    {
        if (command is not { CollectionId: { } collection, RequestId: { } request })
        {
            return null;
        }

        // Reads with CancellationToken.None, so a cancelled caller still gets its history entry.
        var content = (await readings.Contents.ReadAsync(new SavedProjectId(collection), CancellationToken.None).ConfigureAwait(false)).Content;
        var requestId = new RequestId(request);
        var saved = content?.Requests.FirstOrDefault(each => each.Id == requestId);
        // A draft that cannot be translated writes no entry.
        var sentRequest = SentDraftTranslation.ToDomain(requestId, saved?.Name ?? string.Empty, saved?.Folder, command.Draft);
        if (sentRequest is null)
        {
            return null;
        }

        var active = content?.ActiveEnvironment is { } id
            ? content.Environments.FirstOrDefault(each => each.Id == id)
            : null;
        // Exactly one of response and failure is expected: the caller passes failure when there is
        // no response.
        var entry = response is not null
            ? SentRequest.Answered(sentRequest, active?.Id, active?.Name, response, secrets)
            : SentRequest.Failed(sentRequest, active?.Id, active?.Name, failure!, secrets);
        // The body travels beside the entry rather than inside it.
        var recorded = entry.Response?.Body.ToArray();
        // The entry is stored with an empty body, and the copied bytes are sent alongside it in
        // the same command.
        entry = entry with { Response = entry.Response is null ? null : entry.Response with { Body = System.ReadOnlyMemory<byte>.Empty } };
        try
        {
            // History is scoped to the collection the request belongs to.
            var recording = await _dispatcher.SendAsync(new Jalronor.Sdk.Desktop.History.RecordHistory<SentRequest>(RenromexHistory.ScopeOf(collection), entry, recorded), CancellationToken.None).ConfigureAwait(false);
            return recording.Id;
        }
        catch (Exception problem) when (problem is IOException or UnauthorizedAccessException)
        {
            // The answer goes through regardless; only the history entry is lost.
            return null;
        }
    }

    /// <summary>Names a history entry on the run that kept it — the send a replay resends.</summary>
    private static void Recorded(SendingInRun? run, Guid? entry)
    {
        // Outside a run there is nowhere to note the entry, so the id is dropped.
        if (run is not null)
        {
            run.HistoryEntry = entry;
        }
    }

    /// <summary>The scripts that carry anything — the inherited ones first, the request's own last.</summary>
    private static IReadOnlyList<ScopedScript> Written(IReadOnlyList<InheritedScripts> inherited, Func<InheritedScripts, string> of, string own)
    {
        // Inherited scripts keep their order from the script runner, and the request's own script
        // is always appended last.
        var all = new List<ScopedScript>();
        all.AddRange(inherited.Where(scope => IsWritten(of(scope))).Select(scope => new ScopedScript { Origin = scope.Origin, Source = of(scope) }));
        all.AddRange(IsWritten(own) ? [new ScopedScript { Origin = SylaZa.Contracts.Scripts.ScriptOrigin.Request, Source = own }] : []);
        return all;
    }

    /// <summary>Whether a script carries anything — a tab left blank writes none.</summary>
    private static bool IsWritten(string script) => !string.IsNullOrWhiteSpace(script);

    /// <summary>The credential the request's Authorization header carried, encoded as it is sent.</summary>
    private static IEnumerable<string> BasicCredentialOf(Domain.Transfer.CurlCredential? basic)
        => basic is { Password.Length: > 0 }
            ? [Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(basic.User + ":" + basic.Password))]
            : [];
}
