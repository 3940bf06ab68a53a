namespace SylaZa.Domain.Sending;

/// <summary>A SigV4 signature with the steps it was made through, and the headers it adds to the request.</summary>
public sealed record AwsSigV4Signature
{
    public required string CanonicalRequest { get; init; }

    public required string StringToSign { get; init; }

    /// <summary>The signature in lowercase hex.</summary>
    public required string Signature { get; init; }

    /// <summary>The value of the <c>Authorization</c> header.</summary>
    public required string Authorization { get; init; }

    /// <summary>Every header the signer adds: the <c>X-Amz-</c> ones it signed, then <c>Authorization</c>.</summary>
    public required IReadOnlyList<HttpHeader> Headers { get; init; }
}
