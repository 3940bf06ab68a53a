using SylaZa.Contracts.Assertions;
using SylaZa.Contracts.Extraction;

namespace SylaZa.Contracts.Requests;

/// <summary>
/// Draft request preserved by history in tab and copy/custom workflows.
/// </summary>
public sealed record RequestDraft
{
    /// <summary>Initializes an empty request draft for bindings and copy workflows.</summary>
    public RequestDraft()
    {
    }

    /// <summary>Gets the HTTP method.</summary>
    public required RequestMethod Method { get; init; }
    /// <summary>Gets the URL template.</summary>
    public required string Url { get; init; }
    /// <summary>Gets the query parameters.</summary>
    public IReadOnlyList<RequestRow> Parameters { get; init; } = [];
    /// <summary>Gets request headers.</summary>
    public IReadOnlyList<RequestRow> Headers { get; init; } = [];
    /// <summary>Gets the body draft.</summary>
    public BodyDraft Body { get; init; } = BodyDraft.None;
    /// <summary>Gets the authentication draft.</summary>
    public AuthDraft Auth { get; init; } = AuthDraft.None;
    /// <summary>Gets the per-request assertion drafts.</summary>
    public IReadOnlyList<AssertionDraft> Assertions { get; init; } = [];
    /// <summary>Gets the per-request extraction drafts.</summary>
    public IReadOnlyList<ExtractionDraft> Extractions { get; init; } = [];
    /// <summary>Gets path parameter values backing URL templates.</summary>
    public IReadOnlyList<PathParameterValue> PathValues { get; init; } = [];
    /// <summary>Gets the schema identity for the request body.</summary>
    public string? BodySchema { get; init; }

    /// <summary>Gets the request-phase script text.</summary>
    public string PreRequestScript { get; init; } = string.Empty;

    /// <summary>Gets the post-response script text.</summary>
    public string TestScript { get; init; } = string.Empty;

    /// <summary>Determines whether this draft represents the same request intention.</summary>
    public bool Equals(RequestDraft? other) =>
        other is not null
        && Method == other.Method
        && string.Equals(Url, other.Url, StringComparison.Ordinal)
        && Parameters.SequenceEqual(other.Parameters)
        && Headers.SequenceEqual(other.Headers)
        && Body.Equals(other.Body)
        && Auth.Equals(other.Auth)
        && Assertions.SequenceEqual(other.Assertions)
        && Extractions.SequenceEqual(other.Extractions)
        && Listed(Url, PathValues).SequenceEqual(Listed(other.Url, other.PathValues), StringComparer.Ordinal)
        && string.Equals(SchemaOf(BodySchema), SchemaOf(other.BodySchema), StringComparison.Ordinal)
        && string.Equals(PreRequestScript, other.PreRequestScript, StringComparison.Ordinal)
        && string.Equals(TestScript, other.TestScript, StringComparison.Ordinal);

    /// <summary>Returns a stable hash code consistent with structural request equivalence.</summary>
    public override int GetHashCode()
    {
        // Every input to this hash must be something Equals compares, normalized the same way, or
        // two equal drafts can land in different hash buckets and history or copy features miss
        // the duplicate.
        HashCode hash = new();
        hash.Add(Method);
        hash.Add(Url, StringComparer.Ordinal);
        // Rows are hashed one by one in list order, matching SequenceEqual, so reordering
        // parameters or headers changes both equality and the hash.
        foreach (RequestRow row in Parameters)
        {
            hash.Add(row);
        }

        foreach (RequestRow row in Headers)
        {
            hash.Add(row);
        }

        hash.Add(Body);
        hash.Add(Auth);
        foreach (AssertionDraft assertion in Assertions)
        {
            hash.Add(assertion);
        }

        foreach (ExtractionDraft extraction in Extractions)
        {
            hash.Add(extraction);
        }

        // Hashes the projected path values rather than PathValues itself, so drafts that Listed
        // makes equal also hash alike.
        foreach (string value in Listed(Url, PathValues))
        {
            hash.Add(value, StringComparer.Ordinal);
        }

        hash.Add(SchemaOf(BodySchema), StringComparer.Ordinal);
        hash.Add(PreRequestScript, StringComparer.Ordinal);
        hash.Add(TestScript, StringComparer.Ordinal);
        return hash.ToHashCode();
    }

    /// <summary>
    /// Lists one value per name that PathParameterNames reads from the URL, in that order. Values
    /// whose name the URL lacks are ignored, a missing name counts as an empty string, and with
    /// duplicate names only the first match counts.
    /// </summary>
    private static IEnumerable<string> Listed(
        string url,
        IReadOnlyList<PathParameterValue> values
    ) =>
        PathParameterNames
            .Read(url)
            .Select(
                name =>
                    values.FirstOrDefault(value =>
                        string.Equals(value.Name, name, StringComparison.Ordinal)
                    )?.Value ?? string.Empty
            );

    /// <summary>
    /// Null, empty and whitespace-only schemas all count as no schema, so they compare and hash
    /// alike.
    /// </summary>
    private static string? SchemaOf(string? schema) =>
        string.IsNullOrWhiteSpace(schema) ? null : schema;
}
