namespace SylaZa.Application.Scripts;

/// <summary>The modules a script is allowed to <c>require</c>.</summary>
public static class ScriptModules
{
    /// <summary>The modules that were shipped, by the specifier each is held under.</summary>
    public static IReadOnlyList<string> Available { get; } =
    [
        "lodash",
        "moment",
        "crypto-js",
        "chai",
        "uuid",
        "tv4",
        "ajv",
        "xml2js",
        "cheerio",
        "csv-parse/lib/sync",
        "atob",
        "btoa",
    ];
}
