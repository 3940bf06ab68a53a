/*
 * Reads the url field of a Postman request, which may be a plain string or an object of parts.
 * Address prefers the object's non-blank raw text; otherwise it rebuilds the address from
 * protocol, host, port, path, query rows and hash. PathValues collects the named entries of its
 * "variable" array.
 */
using System.Text;
using System.Text.Json;
using SylaZa.Contracts.Requests;

namespace SylaZa.Infrastructure.Transfer;

internal static class PostmanUrlReader
{
    public static string Address(JsonElement url)
    {
        if (url.ValueKind is JsonValueKind.String)
        {
            return (url.GetString() ?? string.Empty).Trim();
        }

        if (url.ValueKind is not JsonValueKind.Object)
        {
            return string.Empty;
        }

        // A raw value made only of whitespace is ignored, so the address is built from the parts
        // below instead.
        if (PostmanJson.Text(url, "raw") is { } raw && raw.Trim().Length > 0)
        {
            return raw.Trim();
        }

        var address = new StringBuilder();
        if (PostmanJson.Text(url, "protocol") is { Length: > 0 } protocol)
        {
            address.Append(protocol).Append("://");
        }

        address.Append(Parts(url, "host", '.'));
        if (PostmanJson.Text(url, "port") is { Length: > 0 } port)
        {
            address.Append(':').Append(port);
        }

        var path = Parts(url, "path", '/');
        if (path.Length > 0)
        {
            address.Append(path.StartsWith('/') ? string.Empty : "/").Append(path);
        }

        // Disabled rows and rows with an empty name are dropped. Names and values are joined as
        // they are, with no URL encoding.
        var query = string.Join(
            '&',
            PostmanCollectionReader.Rows(url, "query")
                .Where(row => row.Enabled && row.Name.Length > 0)
                .Select(row => row.Name + "=" + row.Value)
        );
        if (query.Length > 0)
        {
            address.Append('?').Append(query);
        }

        if (PostmanJson.Text(url, "hash") is { Length: > 0 } fragment)
        {
            address.Append('#').Append(fragment);
        }

        return address.ToString().Trim();
    }

    public static IReadOnlyList<PathParameterValue> PathValues(JsonElement url)
    {
        var values = new List<PathParameterValue>();
        // The name falls back to "id" when "key" is missing or null. Entries whose name ends up
        // empty are skipped, and a missing value becomes an empty string.
        values.AddRange(
            PostmanJson.Array(url, "variable")
                .Select(variable =>
                    (
                        Name: PostmanJson.Text(variable, "key") ?? PostmanJson.Text(variable, "id"),
                        Value: PostmanJson.Text(variable, "value")
                    )
                )
                .Where(variable => variable.Name is { Length: > 0 })
                .Select(variable => new PathParameterValue
                {
                    Name = variable.Name!,
                    Value = variable.Value ?? string.Empty,
                })
        );
        return values.AsReadOnly();
    }

    /// <summary>
    /// Array parts that are objects contribute their "value" text, and other parts contribute their
    /// scalar text. Parts with no text are dropped, so a host of ["a", null, {"value":"b"}] joins
    /// to "a.b".
    /// </summary>
    private static string Parts(JsonElement url, string name, char separator) =>
        PostmanJson.Property(url, name) is { } property
            ? property.ValueKind switch
            {
                JsonValueKind.Array => string.Join(
                    separator,
                    property
                        .EnumerateArray()
                        .Select(
                            part =>
                                part.ValueKind == JsonValueKind.Object
                                    ? PostmanJson.Text(part, "value")
                                    : PostmanJson.TextOf(part)
                        )
                        .OfType<string>()
                ),
                JsonValueKind.String => property.GetString() ?? string.Empty,
                _ => string.Empty,
            }
            : string.Empty;
}
