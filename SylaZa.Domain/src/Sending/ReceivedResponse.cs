using System.Collections.Generic;
using SylaZa.Domain.Cookies;

namespace SylaZa.Domain.Sending;

/// <summary>
/// La respuesta entera, tal y como llegó: estado, cuerpo, tamaño, tiempo.
/// </summary>
public sealed record ReceivedResponse
{
    /// <summary>
    /// No range check is made here; whatever status arrived is kept.
    /// </summary>
    public required int StatusCode { get; init; }

    public required string ReasonPhrase { get; init; }

    /// <summary>
    /// Las cabeceras de la respuesta, tal y como llegaron. Una lista, no un diccionario: una
    /// respuesta puede repetir una cabecera — varios Set-Cookie del mismo servidor son lo normal
    /// — y un diccionario se tragaría todas salvo una, en silencio.
    /// </summary>
    public required IReadOnlyList<HttpHeader> Headers { get; set; }

    /// <summary>
    /// Record equality compares this and Headers by buffer and instance, not content, so two
    /// equal-looking responses from different buffers are unequal.
    /// </summary>
    public required ReadOnlyMemory<byte> Body { get; set; }

    /// <summary>
    /// Si el cuerpo dejó de leerse en el tope de lectura.
    /// </summary>
    public bool Truncated { get; init; }

    /// <summary>
    /// La cabecera Content-Type tal y como la anuncia el servidor — null si la respuesta no la
    /// trae.
    /// </summary>
    public string? ContentType { get; init; }

    public required TimeSpan Duration { get; init; }

    /// <summary>
    /// Set by whoever builds the response, not computed from Body here, so the two can differ when
    /// Truncated.
    /// </summary>
    public required long Size { get; init; }

    /// <summary>
    /// La petición que dio esta respuesta se mandó sin verificar su certificado TLS.
    /// </summary>
    public bool CertificateUnchecked { get; init; }

    /// <summary>
    /// Empty rather than null when no cookies are given.
    /// </summary>
    public IReadOnlyList<CookiesReceived> Cookies { get; init; } = Array.Empty<CookiesReceived>();

    /// <summary>Cómo presentar <see cref="Body"/>, según <see cref="ContentType"/> y el propio cuerpo.</summary>
    public BodyView View => BodyView.Of(ContentType, Body.Span);
}
