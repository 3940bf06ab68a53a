using System.Collections.Immutable;

namespace SylaZa.Application.Scripts;

/// <summary>
/// What one script needs before it can run: the methods each <c>pm</c> call reaches, the facade those calls are made behind,
/// and the text itself.
/// </summary>
public sealed record ScriptProgram
{
    /// <summary>The name a failure inside the shared prelude is reported under, as distinct from one in the script itself.</summary>
    public const string PreludeName = "prelude";

    /// <summary>The name a failure inside the script itself is reported under.</summary>
    public const string ScriptName = "script";

    /// <summary>The property the prelude throws a refused construct's name on, so the client can be told what the script used.</summary>
    public const string UnsupportedProperty = "renromexUnsupported";

    /// <summary>The name of the prelude's guard.</summary>
    public const string GuardName = "__renromex_guard";

    /// <summary>The name of the prelude's JSON measuring helper.</summary>
    public const string JsonMeasureName = "__renromex_json_measure";

    /// <summary>The name of the prelude's JSON writing helper.</summary>
    public const string JsonWriteName = "__renromex_json_write";

    /// <summary>The name of the prelude's helper for uncaught failures.</summary>
    public const string UncaughtName = "__renromex_uncaught";

    /// <summary>The property the prelude throws a refused change's name on.</summary>
    public const string RefusalProperty = "renromexRefusal";

    /// <summary>What one refusal named, for the client to show.</summary>
    public const string SubjectProperty = "renromexSubject";

    /// <summary>The methods the facade may call, by the name the prelude holds each under.</summary>
    public required IReadOnlyDictionary<string, Delegate> Natives { get; init; }

    /// <summary>The methods whose answer the prelude reads back as a promise rather than as text.</summary>
    public IReadOnlyDictionary<string, Func<string, CancellationToken, System.Threading.Tasks.Task<string>>> Awaited { get; init; }
        = new Dictionary<string, Func<string, CancellationToken, System.Threading.Tasks.Task<string>>>(StringComparer.Ordinal);

    /// <summary>The facade text the script runs behind.</summary>
    public required string Prelude { get; init; }

    /// <summary>The script itself.</summary>
    public required string Source { get; init; }

    /// <summary>The bounds the engine holds the script to while it runs.</summary>
    public ScriptLimits Limits { get; init; } = ScriptLimits.Default;
}
