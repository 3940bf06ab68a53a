namespace SylaZa.Infrastructure.Responses;

/// <summary>A response as it is held on disk.</summary>
///
/// <remarks>
/// <para>
/// A flat description of an HTTP response, with the headers carried as
/// <see cref="ResponseHeaderRecord"/>s.
/// </para>
/// </remarks>
internal sealed record ResponseRecord
{
    /// <summary>
    /// An empty response. A freshly created <see cref="ResponseRecord"/> is equal to this one.
    /// </summary>
    public static readonly ResponseRecord None = new();

    /// <summary>The response's id within its scope; null until one has been assigned to it.</summary>
    public Guid? Id { get; init; }

    /// <summary>When the response was received.</summary>
    public DateTimeOffset ReceivedAt { get; init; }

    /// <summary>The method that was sent.</summary>
    public string Method { get; init; }

    /// <summary>The address that was requested.</summary>
    public string Address { get; init; }

    /// <summary>The response's status code.</summary>
    public int StatusCode { get; init; }

    /// <summary>The reason phrase the response carried.</summary>
    public string ReasonPhrase { get; init; }

    /// <summary>The response's headers, in the order they were received.</summary>
    public ResponseHeaderRecord[] Headers { get; set; }

    /// <summary>The media type the response's body declared, null when it declared none.</summary>
    public string? ContentType { get; set; }

    /// <summary>How long the request took.</summary>
    public TimeSpan Duration { get; set; }

    /// <summary>The size of the body that was received, in bytes.</summary>
    public long Size { get; set; }

    /// <summary>The size of the body that was shown, in bytes.</summary>
    public long? ShownSize { get; set; }

    /// <summary>Whether the body was cut off before it was shown.</summary>
    public bool Truncated { get; set; }

    /// <summary>Whether the server's certificate went unchecked.</summary>
    public bool CertificateUnchecked { get; set; }

    /// <summary>The outcome of each assertion the request ran.</summary>
    public AssertionResultRecord[] Assertions { get; set; } = Array.Empty<AssertionResultRecord>();

    /// <summary>The response's own values that were kept as variables.</summary>
    public KeptExtractionRecord[] Extractions { get; set; }

    /// <summary>The visualization of the response's body, or null when there was none.</summary>
    public VisualizationRecord? Visualization { get; set; }
}
