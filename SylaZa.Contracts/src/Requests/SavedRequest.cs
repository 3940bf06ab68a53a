using SylaZa.Contracts.Assertions;
using SylaZa.Contracts.Extraction;

namespace SylaZa.Contracts.Requests;

/// <summary>
/// A request exactly as it sits on disk — the full editor-owned shape the file format must
/// round-trip without losing any of it.
///
/// Fields the editor does not act on are carried here and round-tripped as raw content, so an
/// edit never loses them.
/// </summary>
public sealed record SavedRequest
{
    /// <summary>
    /// The UUID from the file's `id` field — not the filename. A request carrying an id that
    /// already belongs to another request in the same file gets a fresh one on save.
    /// </summary>
    public required Guid Id { get; init; }

    /// <summary>The display name — its own field, distinct from the filename stem.</summary>
    public required string Name { get; init; }

    /// <summary>
    /// Required with no default, like Id, Name and Url, so every construction has to supply a
    /// method.
    /// </summary>
    public required RequestMethod Method { get; init; }

    /// <summary>The raw URL text, environment placeholders unresolved.</summary>
    public required string Url { get; init; }

    /// <summary>
    /// Defaults to an empty list rather than null, so an initializer that leaves it out still
    /// yields something enumerable.
    /// </summary>
    public IReadOnlyList<RequestRow> Parameters { get; init; } = Array.Empty<RequestRow>();

    /// <summary>
    /// Request-level headers; a same-named header in the enclosing folder or collection settings is
    /// overridden by these.
    /// </summary>
    public IReadOnlyList<RequestRow> Headers { get; init; } = Array.Empty<RequestRow>();

    /// <summary>
    /// Defaults to the shared None body, so a request built without a body still carries a non-null
    /// draft.
    /// </summary>
    public BodyDraft Body { get; init; } = BodyDraft.None;

    /// <summary>
    /// Request-level auth; it overrides the auth of the enclosing scope's settings, and defaults to
    /// None rather than null.
    /// </summary>
    public AuthDraft Auth { get; init; } = AuthDraft.None;

    /// <summary>Assertions.</summary>
    public IReadOnlyList<AssertionDraft> Assertions { get; init; } = Array.Empty<AssertionDraft>();

    /// <summary>Extractions.</summary>
    public IReadOnlyList<ExtractionDraft> Extractions { get; init; } = Array.Empty<ExtractionDraft>();

    /// <summary>
    /// Path-parameter values — the editor's own fills for <c>:name</c> segments in the URL,
    /// supplied when the URL bar is typed. The URL string is saved verbatim at
    /// those positions; these hold what the user typed into the path-value strip, keyed by
    /// name exactly as <see cref="PathParameterValue.Name"/>, and are persisted in a request
    /// vendor block so a reopen recovers them. Empty when the URL has no `:name` segments, and
    /// when an older file carries no such block.
    /// </summary>
    public IReadOnlyList<PathParameterValue> PathValues { get; init; } = Array.Empty<PathParameterValue>();

    /// <summary>
    /// The draft JSON Schema, character-for-character. Saved with body type <c>json</c> only.
    /// </summary>
    public string BodySchema { get; init; } = string.Empty;

    /// <summary>Pre-request script — self-contained request-level hooks only.</summary>
    public string PreRequestScript { get; init; } = string.Empty;

    /// <summary>Test script — self-contained request-level hooks only.</summary>
    public string TestScript { get; init; } = string.Empty;
}
