namespace SylaZa.Application.Scripts;

/// <summary>The <c>pm.*</c> facade, as source and as the names of what it refuses.</summary>
public static class ScriptPrelude
{
    /// <summary>
    /// Read once, on first use of Text; a missing resource throws here and, with the default Lazy
    /// mode, the same failure is rethrown on every later read.
    /// </summary>
    private static readonly Lazy<string> Read = new(() =>
    {
        using var stream = typeof(ScriptPrelude).Assembly.GetManifestResourceStream("SylaZa.Application.Scripts.Prelude.js")
            ?? throw new InvalidOperationException("The prelude of the scripts is not in the assembly.");
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    });

    /// <summary>The prelude itself.</summary>
    public static string Text => Read.Value;

    /// <summary>The names of the features a script may not use.</summary>
    public static IReadOnlySet<string> Unsupported { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        "import", "pm.cookies", "pm.vault", "pm.require", "BigInt", "BigInt64Array", "BigUint64Array",
        "Intl", "Atomics", "SharedArrayBuffer",
        "...rest",
        "with", "__renromex_guard",
    };
}
