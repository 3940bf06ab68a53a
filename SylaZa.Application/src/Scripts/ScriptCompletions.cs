using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SylaZa.Contracts.Scripts;

namespace SylaZa.Application.Scripts;

/// <summary>What a member after the typed dot could be.</summary>
public static partial class ScriptCompletions
{
    /// <summary>The members of the object at the caret — at the end of a typed dot path — or null when there are none.</summary>
    public static ScriptCompletion? At(string text, int line, int column)
    {
        ArgumentNullException.ThrowIfNull(text);
        var source = LineOf(text, line);
        if (source is null) return null;
        // The column is 1-based and points just past the caret, so column 1 keeps nothing and a
        // column past the end keeps the whole line; a column of zero or less also keeps nothing.
        var before = source[..System.Math.Clamp(column - 1, 0, source.Length)];
        var typed = Typed().Match(before);
        var path = typed.Groups["path"].Value.TrimEnd('.');
        var typedName = typed.Groups["name"].Value;
        // An empty path with no typed name means nothing is being typed, so no list shows, even
        // though bare scope has members.
        if (path.Length + typedName.Length is 0) return null;
        // Scripts may use pm as another name for renromex, so "pm.response" is looked up as
        // "renromex.response"; only the whole word pm is rewritten, not a prefix like "pmx".
        var key = path == "pm" ? "renromex" : path.StartsWith("pm.", System.StringComparison.Ordinal) ? "renromex." + path[3..] : path;
        // The column moves back by the partly typed name, so the editor replaces that name rather
        // than inserting after it.
        return Members.TryGetValue(Asserted(key), out var members)
            ? new ScriptCompletion { Line = line, Column = column - typedName.Length, Members = members }
            : null;
    }

    private static readonly ScriptMember Not = Member("not", "not");

    /// <summary>Drops the negations from an assertion chain, so a negated chain completes like the plain one.</summary>
    private static string Asserted(string key) =>
        !key.StartsWith("renromex.response.to.", System.StringComparison.Ordinal) ? key
        : string.Join('.', key.Split('.').Where(part => part != Not.Name));

    /// <summary>
    /// Lines are 1-based and split on '\n' only, so a '\r' before it stays at the end of the line;
    /// a line past the last one, or below 1, gives null.
    /// </summary>
    private static string? LineOf(string text, int line)
    {
        if (line < 1) return null;
        var start = 0;
        for (var index = 1; index < line; index++)
        {
            var next = text.IndexOf('\n', start);
            if (next < 0) return null;
            start = next + 1;
        }

        var end = text.IndexOf('\n', start);
        return end < 0 ? text[start..] : text[start..end];
    }

    private const string Assertions = "renromex.response.to";

    private static readonly ScriptMember[] Scope =
        [Member("get", "get(name)"), Member("set", "set(name, value)"), Member("unset", "unset(name)"), Member("has", "has(name)"), Member("replaceIn", "replaceIn(text)")];

    /// <summary>Keyed by the dot path as typed; the empty key is bare scope.</summary>
    private static readonly IReadOnlyDictionary<string, ScriptMember[]> Members = new Dictionary<string, ScriptMember[]>(System.StringComparer.Ordinal)
    {
        [""] = [Member("renromex", "renromex"), Member("pm", "pm"), Member("console", "console"), Member("crypto", "crypto"), Member("btoa", "btoa(text)"), Member("atob", "atob(base64)")],
        ["renromex"] = [Member("variables", "variables"), Member("environment", "environment"), Member("collectionVariables", "collectionVariables"), Member("globals", "globals"), Member("request", "request"), Member("response", "response"), Member("test", "test(name, run)"), Member("expect", "expect(value)")],
        ["renromex.variables"] = [.. Scope.Where(member => member.Name is not "unset")],
        ["renromex.environment"] = Scope,
        ["renromex.collectionVariables"] = Scope,
        ["renromex.globals"] = Scope,
        ["renromex.request"] = [Member("method", "method"), Member("url", "url"), Member("headers", "headers"), Member("body", "body"), Member("bodyFile", "bodyFile")],
        ["renromex.request.headers"] = [Member("get", "get(name)"), Member("has", "has(name)"), Member("upsert", "upsert(name, value)"), Member("add", "add(name, value)"), Member("remove", "remove(name)"), Member("toObject", "toObject()")],
        ["renromex.response"] = [Member("code", "code"), Member("status", "status"), Member("responseTime", "responseTime"), Member("headers", "headers"), Member("text", "text()"), Member("json", "json()"), Member("to", "to")],
        ["renromex.response.headers"] = [Member("get", "get(name)"), Member("has", "has(name)"), Member("toObject", "toObject()")],
        [Assertions] = [Member("have", "have"), Member("be", "be"), Not],
        [$"{Assertions}.have"] = [Member("status", "status(codeOrReason)"), Member("header", "header(name, value)"), Member("body", "body(textOrRegex)"), Member("jsonBody", "jsonBody(value)"), Not],
        [$"{Assertions}.be"] = [Member("info", "info"), Member("success", "success"), Member("redirection", "redirection"), Member("clientError", "clientError"), Member("serverError", "serverError"), Member("error", "error"), Member("ok", "ok"), Member("accepted", "accepted"), Member("badRequest", "badRequest"), Member("unauthorized", "unauthorized"), Member("forbidden", "forbidden"), Member("notFound", "notFound"), Member("rateLimited", "rateLimited"), Member("json", "json"), Member("withBody", "withBody"), Not],
        ["console"] = [Member("log", "log(...values)"), Member("info", "info(...values)"), Member("warn", "warn(...values)"), Member("error", "error(...values)")],
        ["crypto"] = [Member("hmacSha256", "hmacSha256(key, text)"), Member("sha256", "sha256(text)")],
    };

    private static ScriptMember Member(string name, string call) => new() { Name = name, Call = call };

    /// <summary>
    /// The lookbehind stops a match from starting inside a word or after a dot, so "x.y" is read
    /// from its start; a trailing name is optional, so "renromex." matches with an empty name.
    /// </summary>
    [GeneratedRegex(@"(?<![\w$.])(?<path>(?:[A-Za-z_$][\w$]*\.)*)(?<name>[A-Za-z_$][\w$]*)?$")]
    private static partial Regex Typed();
}
