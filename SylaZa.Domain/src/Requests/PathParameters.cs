using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SylaZa.Domain.Requests;

/// <summary>
/// The ":name" path parameters — the path-segment half of the URL params the
/// request grid edits. The query string half is <see cref="QueryString" />.
/// </summary>
public static partial class PathParameters
{
    /// <summary>The names of the ":name" path segments, in first-occurrence order, each once.</summary>
    public static IReadOnlyList<string> Read(string url)
    {
        // Only the path before the query string is searched, so a ":x" inside the query is never
        // reported as a parameter.
        ArgumentNullException.ThrowIfNull(url);
        var (path, _, _) = QueryString.Split(url);
        return
        [
            .. path.Split('/').Select(NameOf).OfType<string>().Distinct(StringComparer.Ordinal),
        ];
    }

    /// <summary>The address with each ":name" path segment replaced by <paramref name="replacement"/> applied to its name.</summary>
    public static string Replace(string url, Func<string, string> replacement)
    {
        ArgumentNullException.ThrowIfNull(url);
        ArgumentNullException.ThrowIfNull(replacement);
        var (path, question, query) = QueryString.Split(url);
        // Segments that aren't parameters pass through unchanged, and joining on '/' again keeps
        // empty segments, so doubled or trailing slashes survive.
        var segments = path.Split('/').Select(segment =>
        {
            var name = NameOf(segment);
            return name == null ? segment : replacement(name);
        });
        // A null question means the address had no '?', and none is added back; an empty one still
        // restores a bare '?'.
        var queryPart = question == null ? string.Empty : "?" + question;
        return string.Join('/', segments) + queryPart + query;
    }

    /// <summary>The name of a ":name" segment, null for any other.</summary>
    private static string? NameOf(string segment)
    {
        // The pattern is anchored at both ends, so ":id.json" or "a:id" is not a parameter.
        var m = AParameter().Match(segment);
        return m.Success ? m.Groups[1].Value : null;
    }

    /// <summary>A whole segment of a colon, a letter or underscore, then letters, digits, underscores
    /// or hyphens — "{name}", "${name}", anything with a brace in it, is left alone.</summary>
    [GeneratedRegex(@"^:([\p{L}_][\p{L}\p{Nd}_\-]*)$")]
    private static partial Regex AParameter();
}
