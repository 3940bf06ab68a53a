using SylaZa.Contracts.Requests;
using SylaZa.Domain.Sending;

namespace SylaZa.Application.Transfer;

/// One recorded API call: the host, the request as it went out and, when there was one, the response.
public sealed record CapturedCall
{
    /// The host called.
    public required string Host { get; init; }

    /// Whether this was a static asset.
    public bool Static { get; init; }

    /// Whether the call carried credentials.
    public bool CarriesCredentials { get; init; }

    /// The request as it went out.
    public required SavedRequest Request { get; init; }

    /// What came back; null when the peer never answered.
    public KeptResponse? Response { get; init; }
}
