using System.Text.RegularExpressions;

namespace SylaZa.Contracts.Requests;

/// <summary>
/// Reads the ":name" path-segment parameters of a URL for the Parameters tab
/// (<see cref="ParametersSection"/>).
/// </summary>
internal static partial class PathParameterNames
{
    /// <summary>Every ":name" path-segment parameter, deduped by name in first-seen order.</summary>
    public static IEnumerable<string> Read(string url)
    {
        // Only the URL proper — never the query or fragment.
        int questionAt = url.IndexOfAny(['?', '#']);
        // Cuts at the first '?' or '#', so "/a/:id?x=/:y" reads only "/a/:id".
        string head = questionAt < 0 ? url : url[..questionAt];
        // Split on '/' gives empty segments for leading or doubled slashes; they fail the match
        // and drop out.
        return head.Split('/')
            .Select(segment => AParameter().Match(segment))
            .Where(match => match.Success)
            .Select(match => match.Groups[1].Value)
            .Distinct(StringComparer.Ordinal);
    }

    /// <summary>
    /// A whole segment only: ":id" matches, "v:id" and ":1x" do not. A name starts with a letter or
    /// underscore, then letters, digits, '_' or '-'.
    /// </summary>
    [GeneratedRegex(@"^:([\p{L}_][\p{L}\p{Nd}_\-]*)$")]
    private static partial Regex AParameter();
}
