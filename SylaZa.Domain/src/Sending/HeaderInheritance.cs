using SylaZa.Domain.Requests;

namespace SylaZa.Domain.Sending;

/// <summary>
/// The headers a request takes from the scopes around it. Each scope's headers in force (enabled
/// and named) pass down, and a nearer scope's header replaces an outer one of the same name, case
/// ignored. The request's own headers in force, and those its auth writes, replace in turn.
/// </summary>
public static class HeaderInheritance
{
    /// <summary>
    /// The headers inherited in <paramref name="folder"/> (the collection's root when null): the
    /// collection's first, then each folder's from the outermost in, each with the folder it comes
    /// from (null for the collection).
    /// </summary>
    public static IReadOnlyList<InheritedHeader> Of(CollectionContent content, FolderId? folder)
    {
        ArgumentNullException.ThrowIfNull(content);
        var inherited = new List<InheritedHeader>();
        Add(inherited, content.Settings.Headers, null, null);
        foreach (var around in content.FoldersAround(folder))
        {
            Add(inherited, around.Settings.Headers, around.Id, around.Name);
        }

        return inherited;
    }

    /// <summary>
    /// For each inherited header, in order, whether the request replaces it: one of
    /// <paramref name="headers"/> in force has its name, or <paramref name="sentByAuth"/> names it.
    /// </summary>
    public static IReadOnlyList<bool> Replaced(
        IReadOnlyList<InheritedHeader> inherited,
        IReadOnlyList<KeyValueEntry> headers,
        IReadOnlyList<string>? sentByAuth)
    {
        ArgumentNullException.ThrowIfNull(inherited);
        ArgumentNullException.ThrowIfNull(headers);
        var replacing = headers.Where(header => header.Counts).Select(header => header.Name)
            .Concat(sentByAuth ?? [])
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        return [.. inherited.Select(header => replacing.Contains(header.Entry.Name))];
    }

    /// <summary>
    /// The headers a request goes out with: the inherited ones it does not replace, then its own as
    /// they are.
    /// </summary>
    public static IReadOnlyList<KeyValueEntry> Compose(
        IReadOnlyList<InheritedHeader> inherited,
        IReadOnlyList<KeyValueEntry> headers,
        IReadOnlyList<string>? sentByAuth)
    {
        var replaced = Replaced(inherited, headers, sentByAuth);
        return [.. inherited.Where((_, index) => !replaced[index]).Select(header => header.Entry), .. headers];
    }

    private static void Add(List<InheritedHeader> inherited, IReadOnlyList<KeyValueEntry> headers, FolderId? folder, string? name)
    {
        var counted = headers.Where(header => header.Counts).ToList();
        var names = counted.Select(header => header.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        inherited.RemoveAll(header => names.Contains(header.Entry.Name));
        inherited.AddRange(counted.Select(header => new InheritedHeader { Entry = header, Folder = folder, FolderName = name }));
    }
}
