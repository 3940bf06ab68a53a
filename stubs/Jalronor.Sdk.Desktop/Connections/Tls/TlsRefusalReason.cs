// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Connections.Tls), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>Why a field of a connection's TLS material was refused.</summary>
public enum TlsRefusalReason
{
    /// <summary>The field is needed and was left empty.</summary>
    Required,
}
