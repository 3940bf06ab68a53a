using SylaZa.Contracts.Assertions;
using SylaZa.Contracts.Cookies;
using SylaZa.Contracts.Extraction;
using SylaZa.Contracts.Scripts;

namespace SylaZa.Contracts.Sending;

/// <summary>
/// An answer, shown to the person.
/// </summary>
public sealed record ReceivedAnswer
{
    /// <summary>The status code.</summary>
    public required int StatusCode { get; init; }

    /// <summary>The reason phrase.</summary>
    public required string ReasonPhrase { get; init; }

    /// <summary>The headers, in the order received.</summary>
    public required IReadOnlyList<ResponseHeader> Headers { get; init; }

    /// <summary>How the body was taken.</summary>
    public required ResponseBodyKind BodyKind { get; init; }

    /// <summary>The body as text, when it could be decoded; otherwise null.</summary>
    public string? BodyText { get; init; }

    /// <summary>
    /// How many characters of the body text there are.
    /// </summary>
    public int BodyTextLength { get; init; }

    /// <summary>
    /// Whether the body text went past the most that is shown.
    /// </summary>
    public bool BodyTextPastTheMostShown { get; init; }

    /// <summary>
    /// The identifier the body is kept under; null when there is none.
    /// </summary>
    public Guid? BodyId { get; init; }

    /// <summary>The bytes for the preview window; null when there are none.</summary>
    public byte[]? HtmlPreview { get; init; }

    /// <summary>Whether the preview was withheld for being past the preview limit.</summary>
    public bool HtmlPreviewOverLimit { get; init; }

    /// <summary>How many of the criteria came out true.</summary>
    public int AssertionsPassed { get; init; }

    /// <summary>How many of the scripts' own checks came out true.</summary>
    public int TestsPassed { get; init; }

    /// <summary>Whether any extraction failed.</summary>
    public bool ExtractionsFailed { get; init; }

    /// <summary>Whether the body went past the most that can be dealt with.</summary>
    public bool Truncated { get; init; }

    /// <summary>The body's size — what was shown.</summary>
    public required long ShownSize { get; init; }

    /// <summary>The body's size — what it is.</summary>
    public required long Size { get; init; }

    /// <summary>How long the request took.</summary>
    public required TimeSpan Duration { get; init; }

    /// <summary>
    /// Whether the site's certificate was not checked.
    /// </summary>
    public bool CertificateUnchecked { get; init; }

    /// <summary>
    /// What each assertion found, in the arrangement's order. Empty when there are none.
    /// </summary>
    public IReadOnlyList<AssertionOutcome> Assertions { get; set; } = [];

    /// <summary>
    /// What each extraction got, in the arrangement's order. Empty when there are none.
    /// </summary>
    public IReadOnlyList<ExtractionOutcome> Extractions { get; set; } = [];

    /// <summary>
    /// The cookies the site set on the way back. Empty for an answer without any.
    /// </summary>
    public IReadOnlyList<CookieEntry> Cookies { get; set; } = [];

    /// <summary>
    /// Each script's own check. Empty on an ordinary answer.
    /// </summary>
    public IReadOnlyList<ScriptTestOutcome> Tests { get; set; } = [];

    /// <summary>
    /// What the scripts wrote down, in order. Empty when the scripts did not write any.
    /// </summary>
    public IReadOnlyList<ScriptConsoleLine> Console { get; set; } = [];

    /// <summary>
    /// What the response's visualization settled on, or null if the script did not visualize.
    /// </summary>
    public ScriptVisualization? Visualization { get; set; }

    /// <summary>
    /// The id this answer has in the history, for one that is kept.
    /// </summary>
    public Guid? KeptId { get; set; }
}
