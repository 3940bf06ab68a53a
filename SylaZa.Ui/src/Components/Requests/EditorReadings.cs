using System.Runtime.CompilerServices;
using SylaZa.Application.Requests;
using SylaZa.Contracts.Extraction;
using SylaZa.Contracts.Requests;

namespace SylaZa.Ui.Components.Requests;

/// <summary>
/// The editor's readings of what it was asked to show once, kept where more than one
/// part of the editor may need the answer: the JSON body section and, beside it, the
/// collection codec map the request from it, and the Variables panel,
/// which both reads what the body sends and offers the way out when what
/// it names is not there. A reading lives as long as the value it was read from, so a
/// section the collection no longer shows takes its reading with it; whoever asks must
/// still hold that value, which the editor does — the section is the one that handed
/// it over. Magnitude has nothing to read and is not here.
/// </summary>
public sealed class EditorReadings
{
    // Keyed references, not values: reads digest-equal collection sections
    // independently and one digest does not speak for the other.
    private readonly ConditionalWeakTable<string, JsonBodyReading> _json = new();
    /// <summary>
    /// Keyed by the rows list itself, so a new list with equal rows misses and is read again; an
    /// entry goes when its list is collected.
    /// </summary>
    private readonly ConditionalWeakTable<IReadOnlyList<RequestRow>, ParametersRead> _parameters = new();
    /// <summary>
    /// Only the header rows key the entry; the other query parts are checked on lookup, so a change
    /// to any of them misses while the rows stay.
    /// </summary>
    private readonly ConditionalWeakTable<IReadOnlyList<RequestRow>, HeadersRead> _headers = new();
    /// <summary>
    /// Any new collection instance misses, even one equal to an earlier one, so a restored or
    /// extended collection is always read again.
    /// </summary>
    private readonly ConditionalWeakTable<IReadOnlyList<ExtractionDraft>, ExtractionsSection> _extractions = new();

    /// <summary>What the body gate read out of this JSON, or null when it has not
    /// been read yet. A body is read where its section is laid out, so a request
    /// whose body has never been shown does, correctly, have none.</summary>
    public JsonBodyReading? JsonOf(string json)
        => _json.TryGetValue(json, out var reading) ? reading : null;

    /// <summary>
    /// AddOrUpdate replaces a reading kept for the same string reference; an equal string held
    /// elsewhere gets its own entry.
    /// </summary>
    public void KeepJson(string json, JsonBodyReading reading)
        => _json.AddOrUpdate(json, reading);

    /// <summary>The parameters section read from <paramref name="parameters"/>'s own
    /// rows and <paramref name="values"/>'s own bindings, asked for <paramref name="url"/>;
    /// or null when it was not. The reading holds only while the very same URL and
    /// bindings are asked with; anything else is read again.</summary>
    public ParametersSection? ParametersOf(
        string url,
        IReadOnlyList<PathParameterValue> values,
        IReadOnlyList<RequestRow> parameters)
        => _parameters.TryGetValue(parameters, out var read)
            && ReferenceEquals(read.Url, url)
            && read.Values == values
                ? read.Section : null;

    /// <summary>
    /// Replaces any earlier reading for the same rows, so only the latest URL and bindings are
    /// remembered for that list.
    /// </summary>
    public void KeepParameters(
        string url,
        IReadOnlyList<PathParameterValue> values,
        IReadOnlyList<RequestRow> parameters,
        ParametersSection section)
        => _parameters.AddOrUpdate(parameters, new ParametersRead(url, values, section));

    /// <summary>The headers section the editor asked of <paramref name="query"/>'s
    /// own rows, or null when it was not. The reading holds only while the rows and
    /// the inherited, auth and sent parts asked with are the very same.</summary>
    public HeadersSection? HeadersOf(GetHeadersSection query)
        => _headers.TryGetValue(query.Headers, out var read)
            && read.Asked.Inherited == query.Inherited
            && read.Asked.Auth == query.Auth
            && read.Asked.Sent == query.Sent
                ? read.Section : null;

    /// <summary>
    /// The whole query is kept so a later ask can compare its inherited, auth and sent parts
    /// against the ones this section was read with.
    /// </summary>
    public void KeepHeaders(GetHeadersSection query, HeadersSection section)
        => _headers.AddOrUpdate(query.Headers, new HeadersRead(query, section));

    /// <summary>The extractions section the editor read of exactly this collection;
    /// a collection that is not it — say, one a rollback restored, or one this
    /// editor has since had a value added to — asks again.</summary>
    public ExtractionsSection? ExtractionsOf(IReadOnlyList<ExtractionDraft> extractions)
        => _extractions.TryGetValue(extractions, out var section) ? section : null;

    /// <summary>
    /// Replaces a section kept for the same collection instance rather than failing as Add would.
    /// </summary>
    public void KeepExtractions(IReadOnlyList<ExtractionDraft> extractions, ExtractionsSection section)
        => _extractions.AddOrUpdate(extractions, section);

    /// <summary>
    /// Url and Values are kept beside the section so a lookup can refuse it when either differs
    /// from what was asked.
    /// </summary>
    private sealed record ParametersRead(
        string Url,
        IReadOnlyList<PathParameterValue> Values,
        ParametersSection Section);

    /// <summary>
    /// Holds the query asked with, not just its rows, so HeadersOf can tell whether the same parts
    /// were asked.
    /// </summary>
    private sealed record HeadersRead(
        GetHeadersSection Asked,
        HeadersSection Section);
}
