using System.Diagnostics.CodeAnalysis;
using Jalronor.Sdk.Domain;

namespace SylaZa.Domain.Sending;

/// <summary>
/// Dirección *absoluta* de la petición: esquema y host+puerto, que van al DNS, a la conexión
/// y al túnel por su cuenta. Una ruta relativa "/v1/x" no resuelve contra ningún host y se
/// rechaza entera.
/// </summary>
public sealed record RequestAddress
{
    private const string SchemeSeparator = "://";

    private RequestAddress(Uri value)
    {
        Value = value;
    }

    public Uri Value { get; }

    public string Host => Value.Host;

    public int Port => Value.Port;

    /// <summary>
    /// Valida una dirección escrita a mano. Sin esquema en el texto, http: es el predeterminado;
    /// con otro esquema, se rechaza — en lugar de inventar un http:// delante del que el
    /// mensaje de error no sabría explicarse.
    /// </summary>
    public static bool TryParse(
        string? text,
        [NotNullWhen(true)] out RequestAddress? address,
        [NotNullWhen(false)] out Error? error)
    {
        address = null;

        // Null and whitespace-only text both end up empty here and are reported as a missing
        // address.
        var trimmed = text?.Trim() ?? string.Empty;
        if (trimmed.Length == 0)
        {
            error = SendingErrors.AddressRequired();
            return false;
        }

        var scheme = SchemeOf(trimmed);
        var resolved = scheme is null ? Uri.UriSchemeHttp + SchemeSeparator + trimmed : trimmed;

        // Anything other than http or https is refused by name here, before Uri parsing can fail
        // on it with a vaguer error.
        if (scheme is not null &&
            !string.Equals(scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
        {
            error = SendingErrors.UnsupportedScheme();
            return false;
        }

        // An absolute URI without a host is still refused, since the host is what goes to DNS.
        if (!Uri.TryCreate(resolved, UriKind.Absolute, out var uri) || string.IsNullOrEmpty(uri.Host))
        {
            error = SendingErrors.InvalidAddress();
            return false;
        }

        address = new RequestAddress(uri);
        error = null;
        return true;
    }

    /// <summary>
    /// La dirección con un parámetro de consulta más, al final de los que ya tuviera — una copia, que
    /// este record no se muta: quien quiera descartar el cambio se queda con la anterior.
    /// </summary>
    public RequestAddress WithQueryParameter(string name, string value)
    {
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(value);

        // Query keeps its leading '?', and is empty when there is no query.
        var existing = Value.Query.TrimStart('?');
        // Name and value are escaped separately, so an '&' or '=' inside them cannot split the
        // pair: name "a b" with value "x&y" gives "a%20b=x%26y".
        var parameter = $"{Uri.EscapeDataString(name)}={Uri.EscapeDataString(value)}";
        var query = existing.Length == 0 ? parameter : $"{existing}&{parameter}";

        return new RequestAddress(new UriBuilder(Value) { Query = query }.Uri);
    }

    /// <summary>
    /// El esquema "scheme:" de un texto, o null si no lo hay. No un Uri.TryCreate con
    /// IsAbsoluteUri — ese acepta cualquier cosa con dos puntos por delante, "Host: api.example:8080",
    /// y con eso http:// delante de un ejemplo de cabecera.
    /// </summary>
    private static string? SchemeOf(string text)
    {
        // A scheme must start with an ASCII letter. After that it may contain letters, digits,
        // '+', '-' or '.'.
        if (text.Length == 0 || !char.IsAsciiLetter(text[0]))
        {
            return null;
        }

        var at = 1;
        while (at < text.Length &&
               (char.IsAsciiLetterOrDigit(text[at]) || text[at] is '+' or '-' or '.'))
        {
            at++;
        }

        return text.AsSpan(at).StartsWith(SchemeSeparator, StringComparison.Ordinal)
            ? text[..at]
            : null;
    }

    public override string ToString() => Value.AbsoluteUri;
}
