using SylaZa.Contracts.Sending;

namespace SylaZa.Contracts.Scripts;

/// <summary>
///     What a script sent: the request as it went out, and the exchange — the response, or the
///     failure — with how long it took.
/// </summary>
public sealed record ScriptSentRequest
{
    /// <summary>The method as sent.</summary>
#pragma warning disable CS8618 // 'required' members are initialized by the object initializer.
    public required string Method { get; init; }

    /// <summary>The address as sent.</summary>
    public required string Url { get; init; }
#pragma warning restore CS8618

    /// <summary>The saved source of the request, when there is one; null otherwise.</summary>
    public string? Saved { get; init; }

    /// <summary>The request headers as sent; empty when there were none.</summary>
    public IReadOnlyList<ResponseHeader> RequestHeaders { get; init; } = [];

    /// <summary>The request body as text; "" when there was none.</summary>
    public string RequestBody { get; init; } = string.Empty;

    /// <summary>The status the server sent, or null when it sent none.</summary>
    public int? StatusCode { get; init; }

    /// <summary>The reason phrase the server sent, "" when it sent none.</summary>
    public string ReasonPhrase { get; init; } = string.Empty;

    /// <summary>How long the attempt took; null when it is not known.</summary>
    public TimeSpan? Duration { get; init; }

    /// <summary>The response headers, in the order received; empty when there were none or no exchange.</summary>
    public IReadOnlyList<ResponseHeader> ResponseHeaders { get; init; } = [];

    /// <summary>The response body; "" when there was none.</summary>
    public string ResponseBody { get; init; } = string.Empty;

    /// <summary>The failure the request stopped at; null when there was none.</summary>
    public FailedAnswer? Failure { get; init; }

    /// <summary>Why the request could not run; null when it ran.</summary>
    public ScriptProblem? Refusal { get; init; }
}
