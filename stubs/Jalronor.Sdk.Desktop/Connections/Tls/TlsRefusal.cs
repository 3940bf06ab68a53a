// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Connections.Tls), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>One refused field of a connection's TLS material.</summary>
public sealed record TlsRefusal
{
    public required TlsField Field { get; init; }

    public required TlsRefusalReason Reason { get; init; }
}
