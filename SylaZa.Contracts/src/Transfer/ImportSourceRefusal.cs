using SylaZa.Contracts.Sending;

namespace SylaZa.Contracts.Transfer;

/// <summary>A remote import source the client would not take, and why.</summary>
public sealed record ImportSourceRefusal
{
    /// <summary>Why it was not taken.</summary>
    public required ImportSourceRefusalReason Reason { get; init; }

    /// <summary>The cap it exceeded, in megabytes, for an oversized document.</summary>
    public int? LimitMegabytes { get; init; }

    /// <summary>The structured failure answer, for a document that could not be fetched.</summary>
    public FailedAnswer? Failure { get; init; }

    /// <summary>The response status line code, for a refused answer.</summary>
    public int? StatusCode { get; init; }

    /// <summary>The response status line reason phrase, for a refused answer.</summary>
    public string? ReasonPhrase { get; init; }
}
