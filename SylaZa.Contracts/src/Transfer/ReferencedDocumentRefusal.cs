using SylaZa.Contracts.Sending;

namespace SylaZa.Contracts.Transfer;

/// <summary>A reference the client will not fetch or store.</summary>
public sealed record ReferencedDocumentRefusal
{
    /// <summary>The addressed reference.</summary>
    public required string Address { get; init; }

    /// <summary>Why it was not fetched.</summary>
    public required ReferencedDocumentRefusalReason Reason { get; init; }

    /// <summary>The response status line code, for a refused answer.</summary>
    public int? StatusCode { get; init; }

    /// <summary>The response status line reason phrase, for a refused answer.</summary>
    public string? ReasonPhrase { get; init; }

    /// <summary>The structured failure answer, for a refused answer, where one was carried.</summary>
    public FailedAnswer? Failure { get; init; }

    /// <summary>The cap it exceeded, for an oversized reference.</summary>
    public int? Limit { get; init; }
}
