// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Connections.Tls), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>What reading TLS material gave: its content, or why a file could not be used and which.</summary>
public sealed record TlsMaterialReading<T>
{
    /// <summary>The material read; default when refused.</summary>
    public T? Content { get; init; }

    /// <summary>Why the material could not be read; null when it was.</summary>
    public TlsMaterialRefusal? Refusal { get; init; }

    /// <summary>The file refused, or null when none was.</summary>
    public string? File { get; init; }

    internal static TlsMaterialReading<T> Read(T content) => new() { Content = content };

    internal static TlsMaterialReading<T> Refused(TlsMaterialRefusal refusal, string? file) => new() { Refusal = refusal, File = file };
}
