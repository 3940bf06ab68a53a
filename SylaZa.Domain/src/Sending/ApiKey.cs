namespace SylaZa.Domain.Sending;

/// <summary>
/// The header an API key placed in the headers is sent in.
/// </summary>
public static class ApiKey
{
    /// <summary>
    /// The request's headers with the key's header ADDED LAST after them. A request that already
    /// authors a header of the key's name (case-insensitive) sends its headers unchanged, so the
    /// authored header wins, as with <see cref="Authorization.Over"/>.
    /// </summary>
    public static IReadOnlyList<HttpHeader> Over(IReadOnlyList<HttpHeader> headers, HttpHeader key)
    {
        ArgumentNullException.ThrowIfNull(headers);
        ArgumentNullException.ThrowIfNull(key);
        if (headers.Any(header => string.Equals(header.Name, key.Name, StringComparison.OrdinalIgnoreCase)))
        {
            return headers;
        }

        // Builds a new list, so the caller's headers are never changed.
        return [.. headers, key];
    }
}
