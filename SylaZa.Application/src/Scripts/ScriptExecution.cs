/*
 * Runs a sequence of scripts through an IScriptEngine and gives each run a fresh nested Run that
 * hands the engine its host functions, synchronous ones through Natives and awaited ones through
 * Awaited. Before-scripts each get a ScriptRequest over the draft left by the previous script, and
 * their changes are applied in order. After-scripts get the sent draft plus the received response,
 * and any script failure becomes a failed test outcome. Test outcomes, console lines, the
 * visualization and the results of sends accumulate in shared fields across runs, and the readers
 * mask secrets on the way out, including secrets gathered from sends. Each Run is ended once the
 * engine returns, so any later host call becomes a no-op.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Scripts;
using SylaZa.Domain.Scripts;

namespace SylaZa.Application.Scripts;

internal sealed class ScriptExecution
{
    private readonly IScriptEngine _engine;
    private readonly ScriptVariables _variables;
    private readonly ScriptLimits _limits;
    private readonly ScriptSending? _sending;
    private readonly ScriptInfo _info;

    /// <summary>
    /// Counter that produces the ids for _sent. It lives on the execution rather than the Run, so
    /// ids stay unique across every script it runs.
    /// </summary>
    private int _sentCount;

    /// <summary>
    /// Set to 1 after a nested run has finished, and read and reset to 0 by SaveAsync.
    /// </summary>
    private int _keptMeanwhile;
    /// <summary>
    /// Non-null only while a script runs. The request natives return null or "NoRequest" when it is
    /// null.
    /// </summary>
    private ScriptRequest? _request;

    /// <summary>
    /// Null during before-scripts, so response natives return null and Visualize refuses.
    /// </summary>
    private ScriptResponse? _response;
    private Visualization? _visualization;

    private readonly List<ScriptTestOutcome> _tests = [];
    private readonly List<ScriptConsoleLine> _console = [];
    /// <summary>
    /// Keyed by the decimal string id that SentAsync returns to the script, compared ordinally.
    /// </summary>
    private readonly ConcurrentDictionary<string, (ScriptSent Sent, ScriptResponse? Response)> _sent = new(StringComparer.Ordinal);

    /// <summary>
    /// Secrets reported by send results, appended to the mask lists used by Secrets and Console.
    /// </summary>
    private readonly ConcurrentBag<string> _chainedSecrets = [];

    public ScriptExecution(
        IScriptEngine engine,
        ScriptVariables variables,
        ScriptLimits limits,
        ScriptSending? sending = null,
        ScriptInfo? info = null)
    {
        _engine = engine;
        _variables = variables;
        _limits = limits;
        _sending = sending;
        _info = info ?? new ScriptInfo();
    }

    /// <summary>
    /// Builds a new array on each call, so callers get a snapshot and not a live view.
    /// </summary>
    public IReadOnlyCollection<string> Secrets => _variables.Secrets.Concat(_chainedSecrets).ToArray();

    /// <summary>
    /// Scripts run in order, each one seeing the draft produced by the one before it. The first
    /// problem stops the loop and returns no draft, together with the failing script's origin. On
    /// success it returns the final draft with ScriptOrigin.Request.
    /// </summary>
    public async Task<(RequestDraft? Draft, ScriptProblem? Problem, ScriptOrigin Origin)> RunBeforeAsync(
        IReadOnlyList<ScopedScript> scripts,
        RequestDraft draft,
        CancellationToken cancellationToken)
    {
        // Clearing the response makes visualizer calls in before-scripts return
        // "VisualizerBeforeResponse".
        _response = null;
        await _variables.ReadAsync(cancellationToken).ConfigureAwait(false);
        var current = draft;
        foreach (var script in scripts)
        {
            var request = new ScriptRequest(current, false);
            _request = request;
            var problem = await RunAsync(script, cancellationToken).ConfigureAwait(false);
            // Cleared before the next script gets its own request.
            _request = null;
            if (problem is not null) return (null, problem, script.Origin);
            // Changes recorded by the script are folded into the draft only after it ran without a
            // problem.
            current = request.Applied(current);
        }

        return (current, null, ScriptOrigin.Request);
    }

    /// <summary>
    /// Unlike RunBeforeAsync, every script runs even after one fails. Each failure is recorded as a
    /// test outcome with an empty name and ScriptError set, subject to the MaximumTests cap.
    /// </summary>
    public async Task RunAfterAsync(
        IReadOnlyList<ScopedScript> scripts,
        Domain.Sending.ReceivedResponse response,
        RequestDraft sent,
        CancellationToken cancellationToken)
    {
        await _variables.ReadAsync(cancellationToken).ConfigureAwait(false);
        foreach (var script in scripts)
        {
            // Each script starts from the same sent draft, so request changes made by one
            // after-script are not seen by the next.
            _request = new ScriptRequest(sent, true);
            _response = new ScriptResponse(response);
            var problem = await RunAsync(script, cancellationToken).ConfigureAwait(false);
            _request = null;
            _response = null;
            if (problem is not null) Registered(new ScriptTestOutcome { Name = string.Empty, Passed = false, Problem = problem, ScriptError = true, Origin = script.Origin });
        }
    }

    /// <summary>
    /// Reads only from the "variables" scope.
    /// </summary>
    public string? Value(string name) => _variables.Get("variables", name);

    /// <summary>
    /// The non-short-circuit | makes sure the save always runs and the flag is always reset, even
    /// when SaveAsync already returned true.
    /// </summary>
    public async Task<bool> SaveAsync()
        => await _variables.SaveAsync().ConfigureAwait(false) | (Interlocked.Exchange(ref _keptMeanwhile, 0) == 1);

    /// <summary>
    /// Returns masked copies of the outcomes through a record with-expression, leaving the stored
    /// outcomes unmasked.
    /// </summary>
    public IReadOnlyList<ScriptTestOutcome> Tests(IReadOnlyList<string> secrets)
    {
        var tests = new List<ScriptTestOutcome>();
        tests.AddRange(_tests.Select(test => test with
        {
            Name = ScriptRules.Hidden(test.Name, secrets),
            Problem = test.Problem is null ? null : Hidden(test.Problem, secrets)
        }));
        return tests;
    }

    public Visualization? Visualized(IReadOnlyList<string> secrets)
    {
        // The field is read once, so the null check and the copy refer to the same object.
        var visualization = _visualization;
        return visualization is null
            ? null
            : new Visualization { Template = ScriptRules.Hidden(visualization.Template, secrets), Data = ScriptRules.Hidden(visualization.Data, secrets) };
    }

    /// <summary>
    /// Chained secrets are added to the caller's list, and the masked snapshot is taken under the
    /// same lock that Add uses.
    /// </summary>
    public IReadOnlyList<ScriptConsoleLine> Console(IReadOnlyList<string> secrets)
    {
        var hidden = secrets.Concat(_chainedSecrets).ToArray();
        lock (_console)
            return _console.Select(line => line with
            {
                Text = ScriptRules.Hidden(line.Text, hidden),
                Sent = line.Sent is null ? null : Hidden(line.Sent, hidden)
            }).ToArray();
    }

    /// <summary>
    /// Masks the URL, header values (not names), both bodies, the failure message and detail, and
    /// the refusal problem through the ScriptProblem overload.
    /// </summary>
    private static ScriptSentRequest Hidden(ScriptSentRequest sent, IReadOnlyList<string> secrets)
        => sent with
        {
            Url = ScriptRules.Hidden(sent.Url, secrets),
            RequestHeaders = sent.RequestHeaders.Select(header => header with { Value = ScriptRules.Hidden(header.Value, secrets) }).ToArray(),
            RequestBody = ScriptRules.Hidden(sent.RequestBody, secrets),
            ResponseHeaders = sent.ResponseHeaders.Select(header => header with { Value = ScriptRules.Hidden(header.Value, secrets) }).ToArray(),
            ResponseBody = ScriptRules.Hidden(sent.ResponseBody, secrets),
            Failure = sent.Failure is null ? null : sent.Failure with
            {
                Message = sent.Failure.Message is null ? null : ScriptRules.Hidden(sent.Failure.Message, secrets),
                Detail = sent.Failure.Detail is null ? null : ScriptRules.Hidden(sent.Failure.Detail, secrets)
            },
            Refusal = sent.Refusal is null ? null : Hidden(sent.Refusal, secrets)
        };

    /// <summary>
    /// Masks message, feature and subject; every other field is kept as is.
    /// </summary>
    public static ScriptProblem Hidden(ScriptProblem problem, IReadOnlyList<string> secrets)
        => problem with
        {
            Message = ScriptRules.Hidden(problem.Message, secrets),
            Feature = problem.Feature is null ? null : ScriptRules.Hidden(problem.Feature, secrets),
            Subject = problem.Subject is null ? null : ScriptRules.Hidden(problem.Subject, secrets)
        };

    /// <summary>
    /// A new Run binds this script's origin to its callbacks. The finally ends the run even when
    /// the engine throws or is cancelled.
    /// </summary>
    private async Task<ScriptProblem?> RunAsync(ScopedScript script, CancellationToken cancellationToken)
    {
        var run = new Run(this, script.Origin);
        try
        {
            return await _engine.RunAsync(new ScriptProgram
            {
                Natives = run.Natives(),
                Awaited = run.Awaited(),
                Prelude = ScriptPrelude.Text,
                Source = script.Source,
                Limits = _limits
            }, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            run.End();
        }
    }

    /// <summary>
    /// Host bridge for a single script run. _gate serializes the callbacks against End, so a
    /// callback either finishes before End takes effect or is skipped.
    /// </summary>
    private sealed class Run
    {
        private readonly Lock _gate = new();
        private ScriptExecution _execution = null!;
        private ScriptOrigin _origin;
        private bool _ended;
        /// <summary>
        /// Send attempts made by this run only, checked against _limits.Sends.
        /// </summary>
        private int _sends;

        public Run(ScriptExecution execution, ScriptOrigin origin)
        {
            _execution = execution;
            _origin = origin;
        }

        /// <summary>
        /// Both functions go through SentAsync, so they share the per-run send cap and the id
        /// registration. Send resolves names against the "variables" scope.
        /// </summary>
        public Dictionary<string, Func<string, CancellationToken, Task<string>>> Awaited()
            => new Dictionary<string, Func<string, CancellationToken, Task<string>>>(StringComparer.Ordinal)
            {
                ["__renromex_send"] = (written, cancellationToken) => SentAsync(sending => sending.SendAsync(
                    written,
                    name => _execution._variables.Get("variables", name),
                    cancellationToken)),
                ["__renromex_run"] = (path, cancellationToken) => SentAsync(async sending =>
                {
                    // Saving first lets the nested run see this script's current variable values.
                    await _execution._variables.SaveAsync().ConfigureAwait(false);
                    try
                    {
                        return await sending.RunAsync(path, cancellationToken).ConfigureAwait(false);
                    }
                    finally
                    {
                        // Afterwards the flag is raised and the variables are reread, so values
                        // changed by the nested run become visible. The reread uses
                        // CancellationToken.None, so it happens even after cancellation.
                        Interlocked.Exchange(ref _execution._keptMeanwhile, 1);
                        await _execution._variables.ReadAsync(CancellationToken.None, true).ConfigureAwait(false);
                    }
                })
            };

        private async Task<string> SentAsync(Func<ScriptSending, Task<ScriptSent>> send)
        {
            ScriptSent result;
            // The counter is incremented before the comparison. With Sends = 2, the third call
            // makes it 3, which is greater than 2, so that call is refused as "TooManyRequests".
            // Refused attempts still count and still get an id.
            if (Interlocked.Increment(ref _sends) > _execution._limits.Sends)
            {
                result = ScriptSent.Refused("TooManyRequests", string.Empty);
            }
            else
            {
                var sending = _execution._sending;
                result = sending is null ? ScriptSent.Refused("RequestNotFound", string.Empty) : await send(sending).ConfigureAwait(false);
            }

            // Ids come from the execution-wide counter in invariant culture, so the first send is
            // "1". The script then queries the result by this id through __renromex_sent.
            var id = Interlocked.Increment(ref _execution._sentCount).ToString(CultureInfo.InvariantCulture);
            _execution._sent[id] = (result, result.Response is null ? null : new ScriptResponse(result.Response));
            // Secrets are collected without the gate, so later Console output masks them.
            foreach (var secret in result.Secrets) _execution._chainedSecrets.Add(secret);
            // Goes through Heard, so an ended run adds no console line.
            if (result.Line is { } line) Heard(() => _execution.Log(_origin, line));
            return id;
        }

        /// <summary>
        /// Taking the gate waits for any callback in progress before marking the run ended.
        /// </summary>
        public void End()
        {
            using var _ = _gate.EnterScope();
            _ended = true;
        }

        /// <summary>
        /// Synchronous host functions keyed by name. Most go through Heard, so they do nothing
        /// after End, while info, iteration, hash and base64 functions bypass the gate. Without a
        /// request, set and header_change return "NoRequest" and the readers return null; the
        /// headers readers fall back to "[]".
        /// </summary>
        public Dictionary<string, Delegate> Natives()
            => new(StringComparer.Ordinal)
            {
                ["__renromex_get"] = (Func<string, string, string?>)((scope, name) => Heard(() => _execution._variables.Get(scope, name))),
                ["__renromex_set"] = (Action<string, string, string>)((scope, name, value) => Heard(() => _execution._variables.Set(scope, name, value))),
                ["__renromex_unset"] = (Action<string, string>)((scope, name) => Heard(() => _execution._variables.Unset(scope, name))),

                ["__renromex_request_field"] = (Func<string, string?>)(field => Heard(() => _execution._request?.Field(field))),
                ["__renromex_request_set"] = (Func<string, string, string?>)((field, value)
                    => Heard(() => _execution._request is { } request ? request.Set(field, value) : "NoRequest")),
                ["__renromex_header"] = (Func<string, string, string?>)((kind, name)
                    => Heard(() => kind == "request" ? _execution._request?.Header(name) : _execution._response?.Header(name))),
                ["__renromex_headers"] = (Func<string, string>)(kind => Heard(() => kind == "request" ? _execution._request?.HeadersJson : _execution._response?.HeadersJson) ?? "[]"),
                ["__renromex_header_change"] = (Func<string, string, string, string?>)((change, name, value)
                    => Heard(() => _execution._request is { } request ? request.ChangeHeader(change, name, value) : "NoRequest")),
                ["__renromex_response_field"] = (Func<string, string?>)(field => Heard(() => _execution._response?.Field(field))),

                ["__renromex_test"] = (Action<string, bool, string, string?, string?, string?>)((name, passed, message, feature, refusal, subject)
                    => Heard(() => _execution.Test(_origin, name, passed, message, feature, refusal, subject))),
                ["__renromex_log"] = (Action<string, string>)((level, text) => Heard(() => _execution.Log(_origin, level, text))),
                ["__renromex_info"] = (Func<string, string?>)(field => _execution._info.Field(field)),
                ["__renromex_iteration_data"] = (Func<string, string?>)(name => _execution._variables.IterationValue(name)),
                ["__renromex_iteration_object"] = (Func<string>)(() => _execution._variables.IterationObject),
                ["__renromex_hmac"] = (Func<string, string, string>)Hmac,
                ["__renromex_sha256"] = (Func<string, string>)Sha256,
                ["__renromex_btoa"] = (Func<string, string?>)Btoa,
                ["__renromex_atob"] = (Func<string, string?>)Atob,
                ["__renromex_visualizer"] = (Func<string, string, string, string?>)((change, template, data)
                    => Heard(() => _execution.Visualize(change, template, data))),
                ["__renromex_sent"] = (Func<string, string, string?>)((id, field) => Heard(() => _execution.SentField(id, field))),
                ["__renromex_sent_header"] = (Func<string, string, string?>)((id, name)
                    => Heard(() => _execution._sent.TryGetValue(id, out var sent) ? sent.Response?.Header(name) : null)),
                ["__renromex_sent_headers"] = (Func<string, string>)(id
                    => Heard(() => _execution._sent.TryGetValue(id, out var sent) ? sent.Response?.HeadersJson ?? "[]" : "[]") ?? "[]")
            };

        /// <summary>
        /// Returns default once the run has ended, otherwise the result of the callback, computed
        /// while holding the gate.
        /// </summary>
        private T? Heard<T>(Func<T?> asked)
        {
            using var _ = _gate.EnterScope();
            return _ended ? default : asked();
        }

        private void Heard(Action told)
        {
            using var _ = _gate.EnterScope();
            if (!_ended) told();
        }
    }

    /// <summary>
    /// Returns an error code string, or null on success. Any change other than "set" clears the
    /// visualization.
    /// </summary>
    private string? Visualize(string change, string template, string data)
    {
        if (_response is null) return "VisualizerBeforeResponse";
        if (change != "set")
        {
            _visualization = null;
            return null;
        }

        // The byte counts are summed as long so two large strings cannot overflow int before the
        // comparison.
        if ((long)Encoding.UTF8.GetByteCount(template) + Encoding.UTF8.GetByteCount(data) > ScriptRules.MaximumVisualizationBytes)
            return "VisualizationTooLarge";

        _visualization = new Visualization { Template = template, Data = data };
        return null;
    }

    /// <summary>
    /// A problem is built only for failed tests.
    /// </summary>
    private void Test(ScriptOrigin origin, string name, bool passed, string message, string? feature, string? refusal, string? subject)
        => Registered(new ScriptTestOutcome
        {
            Origin = origin,
            Name = name,
            Passed = passed,
            Problem = passed ? null : ScriptProblems.Of(message, feature, refusal, subject)
        });

    /// <summary>
    /// Once MaximumTests is reached, further outcomes are dropped without notice.
    /// </summary>
    private void Registered(ScriptTestOutcome test)
    {
        lock (_tests)
        {
            if (_tests.Count < ScriptRules.MaximumTests) _tests.Add(test);
        }
    }

    /// <summary>
    /// An unknown id yields "RequestNotFound" for "refusal" and null for any other field. Refusal,
    /// subject and message come from the send result; every other field comes from the response, or
    /// is null when there was none.
    /// </summary>
    private string? SentField(string id, string field)
    {
        if (!_sent.TryGetValue(id, out var sent)) return field == "refusal" ? "RequestNotFound" : null;
        return field switch
        {
            "refusal" => sent.Sent.Refusal,
            "subject" => sent.Sent.Subject,
            "message" => sent.Sent.Message,
            _ => sent.Response?.Field(field)
        };
    }

    private void Log(ScriptOrigin origin, ScriptSentRequest? sent)
    {
        // With a status and a duration, the status text reads like "200 (143 ms)", with
        // milliseconds rounded. Otherwise it falls back to the failure reason, then the refusal,
        // then empty, and TrimEnd drops the trailing space left by an empty status.
        var status = sent?.StatusCode is { } code && sent.Duration is { } duration
            ? string.Create(CultureInfo.InvariantCulture, $"{code} ({Math.Round(duration.TotalMilliseconds)} ms)")
            : sent?.Failure?.Reason.ToString() ?? sent?.Refusal?.Refusal?.ToString() ?? string.Empty;
        // A line with no status code is logged at Error level. It is called only with a non-null
        // line, as the dereference assumes.
        Add(new ScriptConsoleLine
        {
            Level = sent?.StatusCode is null ? ScriptConsoleLevel.Error : ScriptConsoleLevel.Log,
            Text = $"→ {sent!.Method} {sent.Url} {status}".TrimEnd(),
            Origin = origin,
            Sent = sent
        });
    }

    /// <summary>
    /// Unknown levels fall back to ScriptConsoleLevel.Log.
    /// </summary>
    private void Log(ScriptOrigin origin, string level, string text)
        => Add(new ScriptConsoleLine
        {
            Level = level switch
            {
                "info" => ScriptConsoleLevel.Info,
                "warn" => ScriptConsoleLevel.Warn,
                "error" => ScriptConsoleLevel.Error,
                _ => ScriptConsoleLevel.Log
            },
            Text = text,
            Origin = origin
        });

    /// <summary>
    /// Once MaximumConsoleLines is reached, further lines are dropped.
    /// </summary>
    private void Add(ScriptConsoleLine line)
    {
        lock (_console)
        {
            if (_console.Count < ScriptRules.MaximumConsoleLines) _console.Add(line);
        }
    }

    /// <summary>
    /// Key and text are UTF-8 encoded, and the HMAC-SHA256 is returned as 64 lowercase hex
    /// characters.
    /// </summary>
    private static string Hmac(string key, string text)
        => Convert.ToHexStringLower(System.Security.Cryptography.HMACSHA256.HashData(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(text)));

    /// <summary>
    /// UTF-8 encodes the text and returns its SHA-256 as 64 lowercase hex characters.
    /// </summary>
    private static string Sha256(string text) => Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(text)));

    // base64 over the same characters — none of them above 255 means nothing is lost;
    // one above it would have come out as something else
    private static string? Btoa(string text)
        => text.Any(character => character > 255) ? null : Convert.ToBase64String(Encoding.Latin1.GetBytes(text));

    private static string? Atob(string text)
    {
        // Whitespace is removed first, so line-wrapped base64 still decodes.
        var characters = new string(text.Where(character => !char.IsWhiteSpace(character)).ToArray());
        // Upper bound on the decoded size. For example, 8 characters give 8 * 3 / 4 + 3 = 9 bytes,
        // while decoding yields at most 6.
        var buffer = new byte[characters.Length * 3 / 4 + 3];
        // Invalid base64 yields null. Latin1 maps each byte to one character from 0 to 255, the
        // inverse of Btoa.
        return !Convert.TryFromBase64String(characters, buffer, out var written) ? null : Encoding.Latin1.GetString(buffer, 0, written);
    }
}
