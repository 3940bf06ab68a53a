/*
 * Supplies suggestion lists to the key-value header editor. The name column gets every known
 * header name from the request tables, each with a localized description where one exists. Any
 * other column gets the values the tables suggest for the row's header name. Both lists are built
 * lazily and kept in fields on the instance, and every result is returned as an already completed
 * task.
 */
using System.Linq;
using SylaZa.Application.Requests;
using Jalronor.Sdk.Ui.Components.Forms;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Requests;

/// <summary>
/// What the header editor suggests, in each column. The vocabulary comes from
/// the core's headers table; the words beside it are translated here, because
/// explaining a header belongs to the surface that speaks to the user.
/// </summary>
public sealed class HeaderSuggestions(IStringLocalizer<HeaderSuggestions> text)
{
    /// <summary>
    /// Name suggestions are built once, on the first name-column request, and the same list is
    /// returned afterwards.
    /// </summary>
    private IReadOnlyList<KeyValueSuggestion> _names;
    /// <summary>
    /// Value suggestions are filled on the first request whose header has suggested values.
    /// </summary>
    private IReadOnlyList<KeyValueSuggestion> _mediaTypes;

    private IStringLocalizer<HeaderSuggestions> Text { get; } = text ?? throw new ArgumentNullException(nameof(text));

    public Task<IReadOnlyList<KeyValueSuggestion>> For(
        KeyValueColumn column,
        KeyValueRow row,
        string typed,
        CancellationToken cancellationToken)
    {
        // The row is required even for the name column, where it is not read.
        ArgumentNullException.ThrowIfNull(row);
        // Any column other than Name is treated as the value column.
        if (column == KeyValueColumn.Name)
        {
            // Each description is looked up once, when the list is built, so the localized text
            // reflects the culture current at that moment.
            _names ??= [.. RequestTables.KnownHeaderNames.Select(name => new KeyValueSuggestion
            {
                Text = name,
                Description = DescriptionOf(name)
            })];
            return Task.FromResult(_names);
        }

        // Values are looked up by the row's current header name. When the tables suggest nothing,
        // a fresh empty list is returned and the cache is left unset, so a later row can still
        // fill it.
        IReadOnlyList<string> values = RequestTables.ValuesSuggestedFor(row.Name);
        if (values.Count == 0)
            return Task.FromResult((IReadOnlyList<KeyValueSuggestion>)Array.Empty<KeyValueSuggestion>());

        _mediaTypes ??= [.. values.Select(value => new KeyValueSuggestion
        {
            Text = value
        })];
        return Task.FromResult(_mediaTypes);
    }

    /// <summary>
    /// Matches only the exact spelling used in the switch. The comparison is ordinal and
    /// case-sensitive, so content-type does not match Content-Type. Names with no case here,
    /// whether the tables know them or not, get a null description.
    /// </summary>
    private string DescriptionOf(string name)
    {
        switch (name)
        {
        case "Authorization": return Text["HeaderSuggestions_Authorization"].Value;
        case "Content-Type": return Text["HeaderSuggestions_ContentType"].Value;
        case "Accept": return Text["HeaderSuggestions_Accept"].Value;
        case "X-Api-Key": return Text["HeaderSuggestions_XApiKey"].Value;
        case "X-Request-Id": return Text["HeaderSuggestions_XRequestId"].Value;
        case "X-Correlation-Id": return Text["HeaderSuggestions_XCorrelationId"].Value;
        case "User-Agent": return Text["HeaderSuggestions_UserAgent"].Value;
        case "Cookie": return Text["HeaderSuggestions_Cookie"].Value;
        case "Cache-Control": return Text["HeaderSuggestions_CacheControl"].Value;
        case "If-None-Match": return Text["HeaderSuggestions_IfNoneMatch"].Value;
        case "If-Match": return Text["HeaderSuggestions_IfMatch"].Value;
        case "If-Modified-Since": return Text["HeaderSuggestions_IfModifiedSince"].Value;
        case "If-Unmodified-Since": return Text["HeaderSuggestions_IfUnmodifiedSince"].Value;
        case "If-Range": return Text["HeaderSuggestions_IfRange"].Value;
        case "Accept-Language": return Text["HeaderSuggestions_AcceptLanguage"].Value;
        case "Accept-Encoding": return Text["HeaderSuggestions_AcceptEncoding"].Value;
        case "Accept-Charset": return Text["HeaderSuggestions_AcceptCharset"].Value;
        case "Content-Encoding": return Text["HeaderSuggestions_ContentEncoding"].Value;
        case "Content-Language": return Text["HeaderSuggestions_ContentLanguage"].Value;
        case "Content-Disposition": return Text["HeaderSuggestions_ContentDisposition"].Value;
        case "Origin": return Text["HeaderSuggestions_Origin"].Value;
        case "Referer": return Text["HeaderSuggestions_Referer"].Value;
        case "Prefer": return Text["HeaderSuggestions_Prefer"].Value;
        case "Range": return Text["HeaderSuggestions_Range"].Value;
        case "Connection": return Text["HeaderSuggestions_Connection"].Value;
        case "Forwarded": return Text["HeaderSuggestions_Forwarded"].Value;
        case "X-Forwarded-For": return Text["HeaderSuggestions_XForwardedFor"].Value;
        case "X-Forwarded-Host": return Text["HeaderSuggestions_XForwardedHost"].Value;
        case "X-Forwarded-Proto": return Text["HeaderSuggestions_XForwardedProto"].Value;
        case "Pragma": return Text["HeaderSuggestions_Pragma"].Value;
        case "DNT": return Text["HeaderSuggestions_DNT"].Value;
        case "From": return Text["HeaderSuggestions_From"].Value;
        case "TE": return Text["HeaderSuggestions_TE"].Value;
        case "Upgrade": return Text["HeaderSuggestions_Upgrade"].Value;
        case "Via": return Text["HeaderSuggestions_Via"].Value;
        default: return null;
        }
    }
}
