namespace SylaZa.Domain.Sending;

/// <summary>What went wrong with a sending.</summary>
public enum SendFailureKind
{
    /// <summary>
    /// What broke the sending; Other covers any failure these do not name.
    /// </summary>
    HostNotFound,
    ConnectionRefused,
    TlsRejected,
    Certificate,
    TimedOut,
    Cancelled,

    /// <summary>Something else went wrong.</summary>
    Other,

    ClientCertificate,

    Authority,

    /// <summary>No bytes arrived within the wait.</summary>
    Stalled,
}
