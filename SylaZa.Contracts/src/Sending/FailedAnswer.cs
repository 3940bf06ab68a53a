using Jalronor.Sdk.Desktop.Connections.Tls;

namespace SylaZa.Contracts.Sending;

public sealed record FailedAnswer
{
    /// <summary>
    /// The only required member. Every other one may be left unset, reading as null or, for the two
    /// flags, false.
    /// </summary>
    public required SendFailureReason Reason { get; init; }
    /// <summary>
    /// Host and Port are separate and optional, so either may be present without the other.
    /// </summary>
    public string? Host { get; init; }
    public int? Port { get; init; }

    /* The error's own message. */
    public string? Detail { get; init; }

    /* How long had passed when the send failed. */
    public TimeSpan? After { get; init; }

    /* How many bytes had been received. */
    public long? Received { get; init; }

    /* A message accompanying the failure. */
    public string? Message { get; init; }

    /* The redirect limit, for a failure from too many redirects. */
    public int? RedirectLimit { get; init; }

    /* What was wrong with the client certificate, when that is the reason. */
    public TlsMaterialRefusal? ClientCertificateRefusal { get; init; }

    /* Which file was in question, when one was. */
    public string? File { get; init; }

    /* What was wrong with the authorities file, when that is the reason. */
    public TlsMaterialRefusal? AuthorityRefusal { get; init; }

    /* Whether the server's root was untrusted. */
    public bool RootUntrusted { get; init; }

    /* Whether only the certificate authorities were trusted. */
    public bool AuthoritiesOnly { get; init; }
}
