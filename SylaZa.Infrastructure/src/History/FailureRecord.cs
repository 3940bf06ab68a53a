namespace SylaZa.Infrastructure.History;

using System.Text.Json.Serialization;

/// <summary>
/// The persisted shape of one failed send — a flat, kind-tagged record. The kind is a lowerCamelCase
/// name, and every field a given kind does not carry stays null.
/// </summary>
/// <param name="Kind">Which failure, in lowerCamelCase.</param>
/// <param name="Host">The host the request was sent to.</param>
/// <param name="Port">The explicit port the address named; omitted when it named none.</param>
/// <param name="Reason">The reason given for a configuration rejection.</param>
/// <param name="After">The pause a server asked for; omitted when it named none.</param>
/// <param name="Received">The response's total size in bytes, on a size limit rejection.</param>
/// <param name="Message">A free-form description of the failure, with null where the failure carries none.</param>
/// <param name="RedirectLimit">The redirect hop limit that was applied.</param>
/// <param name="ClientCertificateRefusal">The client certificate refusal as a lowerCamelCase name.</param>
/// <param name="File">The file the key pair came from.</param>
/// <param name="AuthorityRefusal">The authority refusal as a lowerCamelCase name.</param>
/// <param name="RootUntrusted">Whether the peer root was untrusted.</param>
/// <param name="AuthoritiesOnly">Whether only authorities were involved.</param>
internal sealed record FailureRecord
{
    /// <summary>Gets which failure.</summary>
    [JsonPropertyOrder(0)]
    public string? Kind { get; init; }

    /// <summary>Gets the host the request was sent to.</summary>
    [JsonPropertyOrder(1)]
    public string? Host { get; init; }

    /// <summary>Gets the explicit port the address named, or null when it named none.</summary>
    [JsonPropertyOrder(2)]
    public int? Port { get; init; }

    /// <summary>Gets the reason, on a configuration rejection only.</summary>
    [JsonPropertyOrder(3)]
    public string? Reason { get; init; }

    /// <summary>Gets the server-requested pause.</summary>
    [JsonPropertyOrder(4)]
    public TimeSpan? After { get; init; }

    /// <summary>Gets the response's total size in bytes, on a size limit only.</summary>
    [JsonPropertyOrder(5)]
    public long? Received { get; init; }

    /// <summary>Gets the failure's free-form description, where the kind supplies one.</summary>
    [JsonPropertyOrder(6)]
    public string? Message { get; init; }

    /// <summary>Gets the redirect hop limit the pipeline applied, on a redirect limit only.</summary>
    [JsonPropertyOrder(7)]
    public int? RedirectLimit { get; init; }

    /// <summary>Gets the client certificate refusal, as a lowerCamelCase name.</summary>
    [JsonPropertyOrder(8)]
    public string? ClientCertificateRefusal { get; init; }

    /// <summary>Gets the file the key pair came from.</summary>
    [JsonPropertyOrder(9)]
    public string? File { get; init; }

    /// <summary>Gets the authority refusal, as a lowerCamelCase name.</summary>
    [JsonPropertyOrder(10)]
    public string? AuthorityRefusal { get; init; }

    /// <summary>Gets whether the peer root was untrusted.</summary>
    [JsonPropertyOrder(11)]
    public bool RootUntrusted { get; init; }

    /// <summary>Gets whether only authorities were involved.</summary>
    [JsonPropertyOrder(12)]
    public bool AuthoritiesOnly { get; init; }
}
