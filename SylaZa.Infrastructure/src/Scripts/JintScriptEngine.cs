using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.RegularExpressions;
using Acornima;
using Acornima.Ast;
using Jint;
using Jint.Native;
using Jint.Native.Function;
using Jint.Native.Promise;
using Jint.Runtime;
using SylaZa.Application.Scripts;
using SylaZa.Contracts.Scripts;

namespace SylaZa.Infrastructure.Scripts;

/// <summary>
/// Runs a script program in Jint: the prelude, then the script as the body of an async function, so it may
/// <c>await</c> what the awaited natives answer, each held to the program's limits.
/// </summary>
public sealed class JintScriptEngine : IScriptEngine
{
    /// <summary>The global that answers a shipped module's exports by its name, once per run.</summary>
    public const string ModuleName = "__renromex_module";

    /// <summary>Where the shipped modules are embedded, each as <c>&lt;name, '/' as '_'&gt;.js</c>.</summary>
    private const string ModuleResource = "SylaZa.Infrastructure.Scripts.Modules.";

    /// <summary>Each module's text is read and parsed once per process; a prepared script serves every engine.</summary>
    private static readonly ConcurrentDictionary<string, Lazy<Prepared<Script>>> Modules = new(StringComparer.Ordinal);

    public Task<ScriptProblem> RunAsync(ScriptProgram program, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(program);
        // One thread from start to end: Jint counts a script's memory by what its thread allocated, and its
        // promises are settled on the thread that waits for them.
        return Task.Factory.StartNew(() => Run(program, cancellationToken), cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
    }

    private static ScriptProblem Run(ScriptProgram program, CancellationToken cancellationToken)
    {
        var limits = program.Limits;
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var started = 0L;
        // The script's last line: the wrapper's call below it is no place in the script.
        var last = program.Source.Count(character => character == '\n') + 1;
        var sending = false;
        var pending = new List<JsValue>();
        var unhandled = new List<(JsValue Promise, JsValue Reason)>();
        using var engine = new Engine(options =>
        {
            options.ExperimentalFeatures = ExperimentalFeature.TaskInterop;
            options.CancellationToken(deadline.Token);
            options.Constraints.PromiseTimeout = Timeout.InfiniteTimeSpan;
            options.LimitMemory(limits.MemoryBytes + limits.LibraryMemoryBytes);
            options.LimitRecursion(limits.Recursion);
            options.RegexTimeoutInterval(limits.RegexDuration);
            options.MaxArraySize(limits.ArrayLength);
        });
        engine.Advanced.PromiseRejectionTracker += (_, tracked) =>
        {
            unhandled.RemoveAll(each => ReferenceEquals(each.Promise, tracked.Promise));
            if (tracked.Operation == PromiseRejectionOperation.Reject) unhandled.Add((tracked.Promise, tracked.Value ?? JsValue.Undefined));
        };
        try
        {
            foreach (var (name, native) in program.Natives) engine.SetValue(name, native);
            foreach (var (name, awaited) in program.Awaited)
            {
                engine.SetValue(name, (Func<string, JsValue>)(text =>
                {
                    if (!sending)
                    {
                        sending = true;
                        deadline.CancelAfter(TimeSpan.FromMilliseconds(Math.Max(0, limits.SendingDuration.TotalMilliseconds - (Environment.TickCount64 - started))));
                    }
                    var promise = JsValue.FromObject(engine, awaited(text, deadline.Token));
                    pending.Add(promise);
                    return promise;
                }));
            }
            var modules = new Dictionary<string, JsValue>(StringComparer.Ordinal);
            engine.SetValue(ModuleName, (Func<string, JsValue>)(name => Module(engine, modules, name)));

            // The run as a whole may take Duration, from here (a first engine of the process is slow to build);
            // once it sends, SendingDuration from here.
            started = Environment.TickCount64;
            deadline.CancelAfter(limits.Duration);
            engine.Execute(Engine.PrepareScript(program.Prelude, ScriptProgram.PreludeName));
            if (Unsupported(program.Source) is { } refused) return refused;
            engine.Evaluate(Engine.PrepareScript("(async () => {" + program.Source + "\n})()", ScriptProgram.ScriptName))
                .UnwrapIfPromise(deadline.Token);
            // Sends the script did not wait for still answer their callbacks before the run ends.
            var all = engine.GetValue("Promise").Get("allSettled");
            while (pending.Count > 0)
            {
                var waiting = new JsArray(engine, pending.ToArray());
                pending.Clear();
                engine.Invoke(all, engine.GetValue("Promise"), [waiting]).UnwrapIfPromise(deadline.Token);
            }
            // A failure in a callback the prelude ran after the script returned, else a rejection nobody handled.
            return Described(engine, last) ?? (unhandled.Count > 0 ? Described(engine, last, unhandled[0].Reason) : null)!;
        }
        catch (ParseErrorException parse)
        {
            return Syntax(parse);
        }
        catch (ScriptPreparationException prepared) when (prepared.InnerException is ParseErrorException parse)
        {
            return Syntax(parse);
        }
        catch (JavaScriptException thrown)
        {
            return Described(engine, last, thrown.Error)!;
        }
        catch (PromiseRejectedException rejected)
        {
            return Described(engine, last, rejected.RejectedValue)!;
        }
        catch (MemoryLimitExceededException)
        {
            return new ScriptProblem { Kind = ScriptProblemKind.Memory };
        }
        catch (RecursionDepthOverflowException)
        {
            return new ScriptProblem { Kind = ScriptProblemKind.Recursion };
        }
        catch (Exception stopped) when (!cancellationToken.IsCancellationRequested
            && stopped is OperationCanceledException or ExecutionCanceledException or TimeoutException or RegexMatchTimeoutException)
        {
            return new ScriptProblem { Kind = sending ? ScriptProblemKind.SendingTimeout : ScriptProblemKind.Timeout };
        }
        catch (ExecutionCanceledException)
        {
            throw new OperationCanceledException(cancellationToken);
        }
        finally
        {
            // Sends still running when the run ends are stopped.
            deadline.Cancel();
        }
    }

    /// <summary>
    /// The script read once on its own: its syntax errors name their place in it, and the constructs the client
    /// refuses (<see cref="ScriptPrelude.Unsupported"/>) are refused before it runs.
    /// </summary>
    private static ScriptProblem? Unsupported(string source)
    {
        var script = new Parser(new ParserOptions { AllowAwaitOutsideFunction = true, AllowReturnOutsideFunction = true, AllowImportExportEverywhere = true })
            .ParseScript(source, ScriptProgram.ScriptName);
        // A name after a dot or before a colon is a property, not the global of that name.
        var properties = new HashSet<Node>();
        foreach (var node in script.DescendantNodesAndSelf())
        {
            if (node is MemberExpression { Computed: false } member) properties.Add(member.Property);
            if (node is Property { Computed: false } property) properties.Add(property.Key);
            var feature = node switch
            {
                ImportDeclaration or ImportExpression or MetaProperty { Meta.Name: "import" } => "import",
                WithStatement => "with",
                RestElement => "...rest",
                BigIntLiteral => "BigInt",
                Identifier { Name: var name } when ScriptPrelude.Unsupported.Contains(name) && !properties.Contains(node) => name,
                _ => null,
            };
            if (feature is not null) return ScriptProblems.Of(string.Empty, feature, null, null, node.Location.Start.Line);
        }
        return null;
    }

    private static ScriptProblem Syntax(ParseErrorException parse) => new()
    {
        Kind = ScriptProblemKind.Syntax,
        Message = parse.Description,
        Line = parse.SourceFile == ScriptProgram.ScriptName ? parse.LineNumber : null,
    };

    /// <summary>
    /// What a thrown value names, as the prelude's <see cref="ScriptProgram.UncaughtName"/> describes it (a refused
    /// change, an unsupported feature or an error, at the script's own line nearest the throw); asked of no value,
    /// the first failure the prelude caught in a callback, or null.
    /// </summary>
    private static ScriptProblem? Described(Engine engine, int last, params JsValue[] thrown)
    {
        if (engine.GetValue(ScriptProgram.UncaughtName) is not Function helper)
            return thrown is [var error] ? ScriptProblems.Of(error.ToString(), null, null, null, null) : null;
        if (engine.Invoke(helper, thrown) is not JsString described) return null;
        using var said = JsonDocument.Parse(described.ToString());
        string? Text(string name) => said.RootElement.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        return ScriptProblems.Of(Text("message") ?? string.Empty, Text("feature"), Text("refusal"), Text("subject"),
            said.RootElement.TryGetProperty("line", out var line) && line.ValueKind == JsonValueKind.Number && line.GetInt32() <= last ? line.GetInt32() : null);
    }

    /// <summary>
    /// A shipped module's exports: its text run as <c>function (module, exports)</c> with a fresh <c>module</c>,
    /// once per run. A name that was not shipped throws a script error.
    /// </summary>
    private static JsValue Module(Engine engine, Dictionary<string, JsValue> modules, string name)
    {
        if (modules.TryGetValue(name, out var exports)) return exports;
        var resource = ModuleResource + name.Replace('/', '_') + ".js";
        if (typeof(JintScriptEngine).Assembly.GetManifestResourceInfo(resource) is null)
            throw new JavaScriptException(engine.Intrinsics.Error, $"Cannot find module '{name}'");
        var prepared = Modules.GetOrAdd(name, _ => new Lazy<Prepared<Script>>(() =>
        {
            using var reader = new StreamReader(typeof(JintScriptEngine).Assembly.GetManifestResourceStream(resource)!);
            return Engine.PrepareScript("(function (module, exports) {" + reader.ReadToEnd() + "\n})", name);
        })).Value;
        var module = new JsObject(engine);
        module.Set("exports", new JsObject(engine));
        engine.Invoke(engine.Evaluate(prepared), module.Get("exports"), [module, module.Get("exports")]);
        return modules[name] = module.Get("exports");
    }
}
