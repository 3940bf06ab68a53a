using System.Collections.Immutable;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Ui.Components.Tables;
using Jalronor.Sdk.Ui.Components.Trees;
using SylaZa.Contracts.Cookies;

namespace SylaZa.Ui.Components.Cookies;

/// <summary>
/// <see cref="CookiesPage"/>'s read: building its tree and the domain's cookie table out of
/// a snapshot's flat cookie list, walking the snapshot once and placing each cookie in its
/// owner's group.
/// </summary>
/// <remarks>
/// The left tree is every domain with its cookies, the right table its one shown domain's
/// cookies - so picking a cookie in the same domain keeps the table rather than rebuilding it.
/// <see cref="CookiesLayout.Rows"/> keys each domain <c>domain:&lt;lowercased&gt;</c> and each
/// cookie by its snapshot index - the keys <see cref="LayOutCookiesHandler.DomainKey"/> and
/// <see cref="LayOutCookiesHandler.CookieKey"/> build.
/// </remarks>
[Jalronor.Sdk.Application.Commands.NotCountedAsFeature]
internal sealed record LayOutCookies(
    IReadOnlyList<CookieEntry> Cookies,
    string Selected,
    IReadOnlySet<string> Expanded) : IQuery<CookiesLayout>
{
    /// <summary>A domain key kept open in addition to <see cref="Expanded"/>.</summary>
    public string? AlsoOpen { init; get; }

    /// <summary>
    /// The layout <see cref="CookiesPage"/> had before this refresh, whose tree and table are
    /// kept where their inputs are unchanged. <see langword="null"/> to rebuild everything.
    /// </summary>
    public CookiesLayout? Before { init; get; }
}

/// <summary>
/// What a pass over the cookie jar settles, held by <see cref="CookiesPage"/> until the
/// next: its domain tree, its domain's cookie table, the key selected, and the inputs each
/// was built from, so an unchanged one is kept rather than rebuilt.
/// </summary>
internal sealed record CookiesLayout
{
    /// <summary>The layout before the first refresh: no cookies, an empty tree and table.</summary>
    public static CookiesLayout Empty { get; } = new()
    {
        Cookies = [],
        Expanded = new HashSet<string>(StringComparer.Ordinal),
        Rows = TreeRows.Empty,
        Table = TableRows<CookieRow>.Of([], CookieRow.KeyOf),
    };

    /// <summary>The jar's cookies this layout is for - flat, in the order the jar listed them.</summary>
    public required IReadOnlyList<CookieEntry> Cookies { get; init; }

    /// <summary>The tree's open keys this layout is for.</summary>
    public required IReadOnlySet<string> Expanded { get; init; }

    /// <summary>The tree this layout built - every domain with its cookies - kept while
    /// the cookies and <see cref="Expanded"/> are the same.</summary>
    public required TreeRows Rows { get; init; }

    /// <summary>The rows the page's table is over - its <see cref="ShownDomain"/>'s cookies,
    /// in jar order - kept while the cookies and that domain are the same.</summary>
    public required TableRows<CookieRow> Table { get; init; }

    /// <summary>The selected key - a domain's or a cookie's.</summary>
    public string? Selected { get; init; }

    /// <summary>The table's domain - the selected cookie's, else the selected domain, else the
    /// first domain.</summary>
    public string? ShownDomain { get; init; }

    /// <summary>The cookie the selection names - <see langword="null"/> for a domain or no
    /// key.</summary>
    public CookieRow? SelectedRow { get; init; }
}

/// <summary>Groups a snapshot's cookies by owning domain (first-seen order), builds the tree
/// of them, and - keeping what the inputs allow - lays out the page's table.</summary>
internal sealed class LayOutCookiesHandler : IQueryHandler<LayOutCookies, CookiesLayout>
{
    /// <summary>The prefix of a domain node's tree key.</summary>
    public const string DomainPrefix = "domain:";

    /// <summary>The prefix of a cookie node's tree key.</summary>
    public const string CookiePrefix = "cookie:";

    /// <inheritdoc />
    public Task<CookiesLayout> HandleAsync(LayOutCookies query, CancellationToken cancellationToken)
    {
        // A null query or cookie list throws at once; an empty list is allowed and yields no
        // domains, an empty tree and an empty table.
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(query.Cookies);

        var cookies = query.Cookies;
        var before = query.Before;
        // Reuse hinges on reference identity, not content: a new list with the same cookies still
        // rebuilds both tree and table, so callers must hand back the same list instance for reuse
        // to apply.
        var keep = before is not null && ReferenceEquals(before.Cookies, cookies);

        // One pass over the jar, its cookies grouped by owning domain in the order each domain is
        // first seen, each cookie named by its own index.
        var domains = new List<(string Domain, List<int> Cookies)>();
        // Case-insensitive, so "Example.com" and "example.com" share one group, labelled by
        // whichever spelling came first; this matches DomainKey lowercasing, so both spellings map
        // to one tree key.
        var index = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        // Each cookie is named by its position in this list, so a key like "cookie:3" only means
        // the same cookie while the list is unchanged.
        for (var at = 0; at < cookies.Count; at++)
        {
            if (!index.TryGetValue(cookies[at].Domain, out var owner))
            {
                // The new group's position is the count before adding, so the first domain seen is
                // 0, the next 1, and so on.
                owner = domains.Count;
                index[cookies[at].Domain] = owner;
                domains.Add((cookies[at].Domain, []));
            }

            domains[owner].Cookies.Add(at);
        }

        // The tree's open keys: the ones asked for, else every domain, plus the one kept open.
        var expanded = query.Expanded is null
            ? new HashSet<string>(
                domains.Select(domain => DomainKey(domain.Domain)),
                StringComparer.Ordinal)
            : new HashSet<string>(query.Expanded, StringComparer.Ordinal);

        // Added after the default set is built, so it also joins the all-domains default; a key
        // naming no domain is kept in the set regardless.
        if (query.AlsoOpen is { } also)
        {
            expanded.Add(also);
        }

        // The selection is resolved against this snapshot: a cookie index at or past Count, or an
        // unknown domain, resolves to null and falls back below.
        var selected = CookieAt(query.Selected, cookies.Count);
        // Looks the domain up case-insensitively, but the key's text is what's returned, so ownBy
        // carries the key's lowercase spelling rather than the group's label.
        var ownBy = DomainOf(query.Selected, index);

        // The table's domain - the selected cookie's, else the selected domain, else the first
        // domain.
        var shown = selected is { } had
            ? cookies[had].Domain
            : ownBy ?? (domains.Count > 0 ? domains[0].Domain : null);

        // Where the selection is carried to - the one named, else the first domain.
        var carry = selected is not null || ownBy is not null
            ? query.Selected
            : domains.Count > 0 ? DomainKey(domains[0].Domain) : null;

        // The tree is kept on its structure - the open set's and the cookies' - but not the
        // selection's: picking a cookie doesn't rebuild it.
        var rows = keep && before!.Expanded.SetEquals(expanded)
            ? before.Rows
            : TreeRows.Of(Nodes(cookies, domains), expanded);

        // The table is kept while the domain is the same - it rebuilds on a refresh or a
        // different domain, from the domain's own cookies, in the jar's order.
        var table = keep && string.Equals(before!.ShownDomain, shown, StringComparison.OrdinalIgnoreCase)
            ? before.Table
            : TableRows<CookieRow>.Of(
                shown is { } inById
                    ? domains[index[inById]].Cookies.Select(at => new CookieRow(at, cookies[at]))
                    : [],
                CookieRow.KeyOf);

        // The layout always records this call's cookies and open set, so the next refresh compares
        // against them.
        return Task.FromResult(new CookiesLayout
        {
            Cookies = cookies,
            Expanded = expanded,
            Rows = rows,
            Table = table,
            Selected = carry,
            ShownDomain = shown,
            SelectedRow = selected is { } chosen
                ? new CookieRow(chosen, cookies[chosen])
                : null,
        });
    }

    /// <summary>A domain node's tree key - the prefix and its lowercased domain.</summary>
    public static string DomainKey(string domain) => DomainPrefix + domain.ToLowerInvariant();

    /// <summary>A cookie node's tree key - the prefix and its snapshot index.</summary>
    public static string CookieKey(int at) => CookiePrefix + at.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>One tree item per domain, in <paramref name="domains"/> order, each with its
    /// cookies as children, named by their cookie names.</summary>
    private static List<TreeItem> Nodes(
        IReadOnlyList<CookieEntry> cookies,
        List<(string Domain, List<int> Cookies)> domains) =>
        domains
            .Select(domain => new TreeItem
            {
                Key = DomainKey(domain.Domain),
                Label = domain.Domain,
                Children = [.. domain.Cookies.Select(at => new TreeItem { Key = CookieKey(at), Label = cookies[at].Name })],
            })
            .ToList();

    /// <summary>The index a <see cref="CookiePrefix"/> key carries, <see langword="null"/> for a
    /// domain key, an unknown key or an index past the snapshot.</summary>
    private static int? CookieAt(string? key, int count) =>
        key is not null
        && key.StartsWith(CookiePrefix, StringComparison.Ordinal)
        && int.TryParse(key.AsSpan(CookiePrefix.Length), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var at)
        && at < count
            ? at
            : null;

    /// <summary>The domain a <see cref="DomainPrefix"/> key carries - the group's own - or
    /// <see langword="null"/> for a cookie or an unknown key.</summary>
    private static string? DomainOf(string? key, Dictionary<string, int> domainAt)
    {
        // A cookie key, an unprefixed key or null yields null here, so the caller falls back to
        // the first domain.
        if (key is null || !key.StartsWith(DomainPrefix, StringComparison.Ordinal))
        {
            return null;
        }

        // The text after "domain:" - lowercase when built by DomainKey, so for
        // "domain:example.com" this is "example.com".
        var name = key[DomainPrefix.Length..];
        // The index is case-insensitive, so a lowercased key still matches a group spelled with
        // capitals.
        return domainAt.ContainsKey(name) ? name : null;
    }
}
