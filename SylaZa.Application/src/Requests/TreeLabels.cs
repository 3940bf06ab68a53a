namespace SylaZa.Application.Requests;

/// <summary>
/// The labels a tree's rows and its history rows are drawn with: a request's name or
/// its address's path, and the title shown beside it.
/// </summary>
public static class TreeLabels
{
    /// <summary>
    /// The path portion of <paramref name="url"/> for a label that shows addresses:
    /// the scheme, the host and the port are dropped, a leading environment placeholder
    /// too, and a query or a fragment with them; a line holding no path answers
    /// <see langword="null" />.
    /// </summary>
    public static string PathOf(string url)
    {
        // Null, empty and whitespace-only addresses all answer null.
        if (string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        string trimmed = url.Trim();

        // A query or a fragment is no part of the path.
        int end = trimmed.IndexOfAny(['?', '#']);

        // For example, "/users?id=1#top" is cut to "/users".
        if (end >= 0)
        {
            trimmed = trimmed.Substring(0, end);
        }

        string path;

        // Matching "}}" answers -1 when there is none, and the check rules that out.
        // "{{base}}/users" gives "/users".
        if (trimmed.StartsWith("{{", StringComparison.Ordinal) && trimmed.IndexOf("}}", StringComparison.Ordinal) is int close and > 1)
        {
            path = trimmed.Substring(close + 2);
        }
        else if (trimmed.StartsWith('/'))
        {
            // An address that starts with a slash is already a path.
            path = trimmed;
        }
        else
        {
            int authority = trimmed.IndexOf("://", StringComparison.Ordinal);
            int from = authority >= 0 ? authority + 3 : 0;
            int slash = trimmed.IndexOf('/', from);
            // A host with no slash after it has no path.
            path = slash >= 0 ? trimmed.Substring(slash) : string.Empty;
        }

        return path.Length == 0 || path == "/" ? null : path;
    }

    /// <summary>
    /// The label <paramref name="item"/> is drawn with: its name, or under <c>Path</c>
    /// a request's path, the name when that has none.
    /// </summary>
    public static string LabelOf(SylaZa.Contracts.Requests.TreeItem item, SylaZa.Contracts.Requests.RequestLabel label)
    {
        ArgumentNullException.ThrowIfNull(item);

        // Only requests under Path show a path. An address without one falls back to the name.
        return item.Kind == SylaZa.Contracts.Requests.TreeItemKind.Request && label == SylaZa.Contracts.Requests.RequestLabel.Path

            ? PathOf(item.Url) ?? item.Name

            : item.Name;
    }

    /// <summary>
    /// The title <paramref name="item"/> carries: the path when the label shows the
    /// name, the name when it shows the path, and <c>null</c> for a folder or a
    /// request whose address holds no path.
    /// </summary>
    public static string TitleOf(SylaZa.Contracts.Requests.TreeItem item, SylaZa.Contracts.Requests.RequestLabel label)
    {
        ArgumentNullException.ThrowIfNull(item);

        if (item.Kind != SylaZa.Contracts.Requests.TreeItemKind.Request || PathOf(item.Url) is not string path)
        {
            return null;
        }

        // The title shows whichever of path and name the label does not.
        return label != SylaZa.Contracts.Requests.RequestLabel.Path ? path : item.Name;
    }

    /// <summary>
    /// The label <paramref name="sent"/> is drawn with beside its method: its name, or
    /// under <c>Path</c> its address's path, the name when that has none; a blank
    /// name falls back to the address.
    /// </summary>
    public static string LabelOfSent(SylaZa.Contracts.History.SentSummary sent, SylaZa.Contracts.Requests.RequestLabel label)
    {
        ArgumentNullException.ThrowIfNull(sent);

        // A blank name is replaced by the whole address before either label uses it.
        string name = string.IsNullOrWhiteSpace(sent.Name) ? sent.Address : sent.Name;

        // Under Path, an address with no path shows the name, or the address when the name is
        // blank.
        return label == SylaZa.Contracts.Requests.RequestLabel.Path ? PathOf(sent.Address) ?? name : name;
    }

    /// <summary>
    /// The title <paramref name="sent"/> carries: its own name where the path shows in
    /// the label, and its whole address otherwise.
    /// </summary>
    public static string TitleOfSent(SylaZa.Contracts.History.SentSummary sent, SylaZa.Contracts.Requests.RequestLabel label)
    {
        ArgumentNullException.ThrowIfNull(sent);

        // An address holding no path reads whole either way, so its title is the
        // whole address.
        return label != SylaZa.Contracts.Requests.RequestLabel.Path || PathOf(sent.Address) is null || string.IsNullOrWhiteSpace(sent.Name)

            ? sent.Address
            : sent.Name;
    }
}
