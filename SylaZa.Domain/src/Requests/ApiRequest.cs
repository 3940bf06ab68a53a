/*
 * Models one stored HTTP request and its settings, such as body, auth, assertions, path values,
 * response schema, extractions and scripts, and places it in a folder at a sibling position. Code
 * outside the assembly can only read its state; changes come through internal methods. The Edit
 * overloads form a chain in which each longer one calls the next shorter one and then sets one
 * more field. The Restore overloads also form a chain: each fills a default for the next field and
 * forwards, until the longest one builds the object. List arguments are copied into new lists, so
 * later changes to the caller's collections do not show through. Position is set through MoveTo on
 * every path, so its non-negative rule always holds.
 */
namespace SylaZa.Domain.Requests;

using SylaZa.Domain.Assertions;
using SylaZa.Domain.Extraction;
using Jalronor.Sdk.Domain;
using Jalronor.Sdk.Domain.Ordering;

/// <summary>One HTTP request beneath its collection and folder.</summary>
public sealed class ApiRequest : Entity<RequestId>, IContentItem, IOrdered
{
    /// <summary>Longest stored name.</summary>
    public const int MaximumNameLength = 200;

    /// <summary>Longest stored URL.</summary>
    public const int MaximumAddressLength = 8000;

    /// <summary>Largest declared body-schema document, in UTF-8 bytes.</summary>
    public const int MaximumBodySchemaBytes = 1_048_576;

    /// <summary>Largest pre-request or test script, in UTF-8 bytes.</summary>
    public const int MaximumScriptBytes = 262_144;

    /// <summary>
    /// The class is sealed and this constructor is private, so instances are made only inside this
    /// class, through Restore, which CopyAs also uses.
    /// </summary>
    private ApiRequest() { }

    /// <inheritdoc/>
    Guid IContentItem.Key => Id.Value;

    /// <inheritdoc/>
    FolderId? IContentItem.Container => Folder;

    /// <summary>The displayed name.</summary>
    public string Name { get; private set; } = string.Empty;

    /// <summary>The HTTP method.</summary>
    public HttpMethod Method { get; private set; } = HttpMethod.Get;

    /// <summary>The target URL; typically contains <c>{{name}}</c> placeholders.</summary>
    public string Url { get; private set; } = string.Empty;

    /// <summary>Query-string parameters.</summary>
    public IReadOnlyList<KeyValueEntry> Parameters { get; private set; } = [];

    /// <summary>Request headers.</summary>
    public IReadOnlyList<KeyValueEntry> Headers { get; private set; } = [];

    /// <summary>The typed request body. Defaults to none.</summary>
    public RequestBody Body { get; private set; } = RequestBody.None;

    /// <summary>How the request authenticates. Defaults to none.</summary>
    public RequestAuth Auth { get; private set; } = RequestAuth.None;

    /// <summary>The JSON Schema declared for the response body; null when no schema is declared.</summary>
    public string? BodySchema { get; private set; }

    /// <summary>The assertions checked against every response; empty when none are defined.</summary>
    public IReadOnlyList<Assertion> Assertions { get; private set; } = [];

    /// <summary>Values lifted out of the response into environment variables after the call.</summary>
    public IReadOnlyList<ResponseExtraction> Extractions { get; private set; } = [];

    /// <summary>Named values that replace the request URL's <c>:name</c> segments.</summary>
    public IReadOnlyList<PathValue> PathValues { get; private set; } = [];

    /// <summary>The script run before the request is sent. Empty means no script.</summary>
    public string PreRequestScript { get; private set; } = string.Empty;

    /// <summary>The script run after the response arrives. Empty means no script.</summary>
    public string TestScript { get; private set; } = string.Empty;

    /// <summary>The containing folder, or null at the collection root.</summary>
    public FolderId? Folder { get; private set; }

    /// <summary>The sibling order; gaps are normal.</summary>
    public int Position { get; private set; }

    /// <inheritdoc/>
    public void MoveTo(int position)
    {
        // A negative value throws before the property changes, so a failed call leaves Position as
        // it was; 0 is accepted.
        ArgumentOutOfRangeException.ThrowIfNegative(position);
        Position = position;
    }

    /// <summary>
    /// The name is stored as given, with no null or length check here, unlike Restore, which
    /// rejects a null name.
    /// </summary>
    internal void Rename(string name) => Name = name;

    /// <summary>
    /// Folder is assigned before MoveTo checks the position, so a negative position throws after
    /// Folder has already been updated.
    /// </summary>
    internal void Place(FolderId? folder, int position) { Folder = folder; MoveTo(position); }

    /// <summary>
    /// The copy gets a new id, name, folder and position and takes every other field from this
    /// instance. Restore copies the lists into new ones, so the copy and the original share no
    /// list. A blank schema set through Edit becomes null in the copy.
    /// </summary>
    internal ApiRequest CopyAs(RequestId id, string name, FolderId? folder, int position) =>
        Restore(id, name, folder, position, Method, Url, Parameters, Headers, Body, Auth, Assertions, PathValues, BodySchema, Extractions, PreRequestScript, TestScript);

    /// <summary>
    /// Both scripts are stored as given; MaximumScriptBytes is not checked here.
    /// </summary>
    internal void Script(string preRequestScript, string testScript)
    {
        PreRequestScript = preRequestScript;
        TestScript = testScript;
    }

    /// <summary>
    /// This is the base of the Edit chain. For example, the four-argument overload sets method and
    /// URL here, then copies parameters and headers.
    /// </summary>
    internal void Edit(HttpMethod method, string url) { Method = method; Url = url; }

    internal void Edit(HttpMethod method, string url, IReadOnlyList<KeyValueEntry> parameters, IReadOnlyList<KeyValueEntry> headers)
    {
        Edit(method, url);
        // The spread builds a new collection, so the entity keeps a snapshot that later edits to
        // the caller's list cannot change.
        Parameters = [.. parameters];
        Headers = [.. headers];
    }

    internal void Edit(HttpMethod method, string url, IReadOnlyList<KeyValueEntry> parameters, IReadOnlyList<KeyValueEntry> headers, RequestBody body)
    {
        Edit(method, url, parameters, headers);
        Body = body;
    }

    internal void Edit(HttpMethod method, string url, IReadOnlyList<KeyValueEntry> parameters, IReadOnlyList<KeyValueEntry> headers, RequestBody body, RequestAuth auth)
    {
        Edit(method, url, parameters, headers, body);
        Auth = auth;
    }

    internal void Edit(HttpMethod method, string url, IReadOnlyList<KeyValueEntry> parameters, IReadOnlyList<KeyValueEntry> headers, RequestBody body, RequestAuth auth, IReadOnlyList<Assertion> assertions)
    {
        Edit(method, url, parameters, headers, body, auth);
        Assertions = [.. assertions];
    }

    internal void Edit(HttpMethod method, string url, IReadOnlyList<KeyValueEntry> parameters, IReadOnlyList<KeyValueEntry> headers, RequestBody body, RequestAuth auth, IReadOnlyList<Assertion> assertions, IReadOnlyList<PathValue> pathValues)
    {
        Edit(method, url, parameters, headers, body, auth, assertions);
        // The names come from PathParameters.Read for the new URL and are compared ordinally,
        // which is case-sensitive. Path values are filtered against the URL passed to this call,
        // so a URL change drops values whose names no longer appear.
        var named = PathParameters.Read(url).ToHashSet(StringComparer.Ordinal);
        var kept = new List<PathValue>();
        // Filtering runs before DistinctBy, so an empty entry cannot hide a later non-empty one
        // with the same name, and the first surviving entry wins. Example: if the names read are
        // {id} and the input is (id,""), (id,"7"), (id,"8"), (x,"1"), the kept list is just
        // (id,"7").
        kept.AddRange(pathValues.Where(value => value.Value.Length > 0 && named.Contains(value.Name)).DistinctBy(value => value.Name, StringComparer.Ordinal));
        PathValues = kept;
    }

    internal void Edit(HttpMethod method, string url, IReadOnlyList<KeyValueEntry> parameters, IReadOnlyList<KeyValueEntry> headers, RequestBody body, RequestAuth auth, IReadOnlyList<Assertion> assertions, IReadOnlyList<PathValue> pathValues, string? bodySchema)
    {
        Edit(method, url, parameters, headers, body, auth, assertions, pathValues);
        // The schema is stored as given, so blank text stays blank here; only Restore turns it
        // into null.
        BodySchema = bodySchema;
    }

    internal void Edit(HttpMethod method, string url, IReadOnlyList<KeyValueEntry> parameters, IReadOnlyList<KeyValueEntry> headers, RequestBody body, RequestAuth auth, IReadOnlyList<Assertion> assertions, IReadOnlyList<PathValue> pathValues, string? bodySchema, IReadOnlyList<ResponseExtraction> extractions)
    {
        Edit(method, url, parameters, headers, body, auth, assertions, pathValues, bodySchema);
        // The extractions are copied last, after the shorter overloads have set every other edited
        // field.
        Extractions = [.. extractions];
    }

    /// <summary>Rebuilds a stored request.</summary>
    public static ApiRequest Restore(RequestId id, string name, FolderId? folder, int position, HttpMethod method, string url) =>
        Restore(id, name, folder, position, method, url, [], []);

    /// <summary>Rebuilds a stored request.</summary>
    public static ApiRequest Restore(RequestId id, string name, FolderId? folder, int position, HttpMethod method, string url, IEnumerable<KeyValueEntry> parameters, IEnumerable<KeyValueEntry> headers) =>
        Restore(id, name, folder, position, method, url, parameters, headers, RequestBody.None);

    /// <summary>Rebuilds a stored request.</summary>
    public static ApiRequest Restore(RequestId id, string name, FolderId? folder, int position, HttpMethod method, string url, IEnumerable<KeyValueEntry> parameters, IEnumerable<KeyValueEntry> headers, RequestBody body) =>
        Restore(id, name, folder, position, method, url, parameters, headers, body, RequestAuth.None);

    /// <summary>Rebuilds a stored request.</summary>
    public static ApiRequest Restore(RequestId id, string name, FolderId? folder, int position, HttpMethod method, string url, IEnumerable<KeyValueEntry> parameters, IEnumerable<KeyValueEntry> headers, RequestBody body, RequestAuth auth) =>
        Restore(id, name, folder, position, method, url, parameters, headers, body, auth, []);

    /// <summary>Rebuilds a stored request.</summary>
    public static ApiRequest Restore(RequestId id, string name, FolderId? folder, int position, HttpMethod method, string url, IEnumerable<KeyValueEntry> parameters, IEnumerable<KeyValueEntry> headers, RequestBody body, RequestAuth auth, IEnumerable<Assertion> assertions) =>
        Restore(id, name, folder, position, method, url, parameters, headers, body, auth, assertions, []);

    /// <summary>Rebuilds a stored request.</summary>
    public static ApiRequest Restore(RequestId id, string name, FolderId? folder, int position, HttpMethod method, string url, IEnumerable<KeyValueEntry> parameters, IEnumerable<KeyValueEntry> headers, RequestBody body, RequestAuth auth, IEnumerable<Assertion> assertions, IEnumerable<PathValue> pathValues) =>
        Restore(id, name, folder, position, method, url, parameters, headers, body, auth, assertions, pathValues, null);

    /// <summary>Rebuilds a stored request.</summary>
    public static ApiRequest Restore(RequestId id, string name, FolderId? folder, int position, HttpMethod method, string url, IEnumerable<KeyValueEntry> parameters, IEnumerable<KeyValueEntry> headers, RequestBody body, RequestAuth auth, IEnumerable<Assertion> assertions, IEnumerable<PathValue> pathValues, string? bodySchema) =>
        Restore(id, name, folder, position, method, url, parameters, headers, body, auth, assertions, pathValues, bodySchema, []);

    /// <summary>Rebuilds a stored request.</summary>
    public static ApiRequest Restore(RequestId id, string name, FolderId? folder, int position, HttpMethod method, string url, IEnumerable<KeyValueEntry> parameters, IEnumerable<KeyValueEntry> headers, RequestBody body, RequestAuth auth, IEnumerable<Assertion> assertions, IEnumerable<PathValue> pathValues, string? bodySchema, IEnumerable<ResponseExtraction> extractions) =>
        Restore(id, name, folder, position, method, url, parameters, headers, body, auth, assertions, pathValues, bodySchema, extractions, null, null);

    /// <summary>Rebuilds a stored request.</summary>
    public static ApiRequest Restore(RequestId id, string name, FolderId? folder, int position, HttpMethod method, string url, IEnumerable<KeyValueEntry> parameters, IEnumerable<KeyValueEntry> headers, RequestBody body, RequestAuth auth, IEnumerable<Assertion> assertions, IEnumerable<PathValue> pathValues, string? bodySchema, IEnumerable<ResponseExtraction> extractions, string? preRequestScript, string? testScript)
    {
        // Nine arguments are checked here before anything is built, so a null one throws
        // ArgumentNullException and no instance is created. Folder, bodySchema and both scripts
        // may be null; the shorter overloads pass null for the scripts and schema.
        ArgumentNullException.ThrowIfNull(extractions);
        ArgumentNullException.ThrowIfNull(pathValues);
        ArgumentNullException.ThrowIfNull(assertions);
        ArgumentNullException.ThrowIfNull(body);
        ArgumentNullException.ThrowIfNull(auth);
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(url);
        ArgumentNullException.ThrowIfNull(parameters);
        ArgumentNullException.ThrowIfNull(headers);

        // Position is left out of the initializer and set last through MoveTo, so its non-negative
        // check applies to restored data too.
        var request = new ApiRequest { Id = id, Name = name, Folder = folder, Method = method, Url = url };
        // Each input sequence is enumerated once into a new list, so the entity holds a snapshot
        // and not the caller's collection.
        var copiedParameters = new List<KeyValueEntry>();
        copiedParameters.AddRange(parameters);
        request.Parameters = copiedParameters;
        var copiedHeaders = new List<KeyValueEntry>();
        copiedHeaders.AddRange(headers);
        request.Headers = copiedHeaders;
        // Body and Auth are assigned as given; unlike the lists, they are not copied into new
        // objects here.
        request.Body = body;
        request.Auth = auth;
        var rules = new List<Assertion>();
        rules.AddRange(assertions);
        request.Assertions = rules;
        var copiedPathValues = new List<PathValue>();
        copiedPathValues.AddRange(pathValues);
        request.PathValues = copiedPathValues;
        // Empty or whitespace-only text becomes null, so a null BodySchema is the only form of "no
        // schema"; for example, "  " is stored as null.
        request.BodySchema = string.IsNullOrWhiteSpace(bodySchema) ? null : bodySchema;
        var copiedExtractions = new List<ResponseExtraction>();
        copiedExtractions.AddRange(extractions);
        request.Extractions = copiedExtractions;
        // A null script becomes an empty string, which the properties treat as "no script", so
        // callers never see null scripts.
        request.PreRequestScript = preRequestScript ?? string.Empty;
        request.TestScript = testScript ?? string.Empty;
        // A negative position throws here after the object is built, and because the object is
        // never returned, the caller gets no half-built request.
        request.MoveTo(position);
        return request;
    }
}
