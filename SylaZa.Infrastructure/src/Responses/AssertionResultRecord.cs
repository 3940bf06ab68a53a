using SylaZa.Infrastructure.Collections;

namespace SylaZa.Infrastructure.Responses;

/// <summary>
/// One declared assertion checked against one iteration's response. The
/// assertion itself is carried whole so the report keeps the declared type
/// and arguments verbatim whatever the run's placeholders resolved to.
/// </summary>
internal sealed record AssertionResultRecord
{
    /// <summary>The declaration as it ran.</summary>
    public AssertionRecord Assertion { get; init; }

    /// <summary>Whether the declared rule or a <c>pm.*.test</c> rule held.</summary>
    public bool Passed { get; init; }

    /// <summary>
    /// The value judged, as answered — the status code, the response time in
    /// milliseconds, the header value or the body text; <c>null</c> where the
    /// check records none.
    /// </summary>
    public string? Actual { get; init; }

    /// <summary>A declared rule's message why it did not hold, else <c>null</c>.</summary>
    public string? Failure { get; init; }

    /// <summary>
    /// The dialect's own verdict message — a
    /// <c>pm.expect(actual, reason).to.xxx</c> rule's <c>reason</c>, when one
    /// was supplied and the rule failed.
    /// </summary>
    public string? Message { get; init; }

    /// <summary>The <c>pm.response.to.have.jsonSchema</c> validator's errors when that rule ran and failed; empty otherwise.</summary>
    public SchemaErrorRecord[] SchemaErrors { get; init; }
}
