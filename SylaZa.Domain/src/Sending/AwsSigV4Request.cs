namespace SylaZa.Domain.Sending;

/// <summary>The parts of a request that SigV4 signs, before they are made canonical.</summary>
public sealed record AwsSigV4Request
{
    /// <summary>The method's name, for example "GET".</summary>
    public required string Method { get; init; }

    /// <summary>The path as it is sent, still escaped.</summary>
    public required string Path { get; init; }

    /// <summary>The query as it is sent, without its '?'.</summary>
    public string Query { get; init; } = string.Empty;

    /// <summary>The request's own headers, <c>Host</c> included.</summary>
    public IReadOnlyList<HttpHeader> Headers { get; init; } = [];

    /// <summary>The lowercase hex SHA-256 of the body, or <see cref="AwsSigV4Signer.UnsignedPayload"/>.</summary>
    public required string PayloadHash { get; init; }

    /// <summary>True to send (and sign) the payload hash as <c>X-Amz-Content-Sha256</c>.</summary>
    public bool SendsPayloadHash { get; init; }
}
