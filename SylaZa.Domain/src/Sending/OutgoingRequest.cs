using SylaZa.Domain.Cookies;
using SylaZa.Domain.Requests;
using HttpMethod = SylaZa.Domain.Requests.HttpMethod;

namespace SylaZa.Domain.Sending;

/// <summary>An immutable outgoing request: method + address + raw, un-interpolated headers and body.</summary>
public sealed record OutgoingRequest
{
    /// <summary>Creates an outgoing request.</summary>
    public OutgoingRequest() { }

    /// <summary>The HTTP method.</summary>
    public required HttpMethod Method { get; init; }

    /// <summary>The request address.</summary>
    public required RequestAddress Address { get; init; }

    /// <summary>The raw, un-interpolated headers.</summary>
    public IReadOnlyList<HttpHeader> Headers { get; init; } = Array.Empty<HttpHeader>();

    /// <summary>The request body.</summary>
    public RequestBody Body { get; init; } = RequestBody.None;

    /// <summary>Multipart form-data files, by name.</summary>
    public IReadOnlyDictionary<string, long> Files { get; init; } = new Dictionary<string, long>(StringComparer.Ordinal);

    /// <summary>The HTTP Signature challenge credential, if any.</summary>
    public ChallengeCredential? Challenge { get; init; }

    /// <summary>AWS SigV4 signing options, if any.</summary>
    public AwsSigning? Signing { get; init; }

    /// <summary>The cookie jar attached for this request, if any.</summary>
    public CookieJar? Cookies { get; init; }
}
