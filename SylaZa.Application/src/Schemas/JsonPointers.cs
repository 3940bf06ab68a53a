using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SylaZa.Application.Schemas;

// JSON Pointers (RFC 6901) as the validator reports them and as a schema's internal
// $ref writes them ("#/definitions/item"): split into names, followed into a document,
// and spelled as the JSON path a person reads.
internal static class JsonPointers
{
    // The unescaped names of the pointer; empty for the whole document. A leading "#" is
    // a URI fragment, so its percent escapes are decoded first.
    public static string[] Segments(string pointer)
    {
        if (pointer.StartsWith('#'))
            pointer = Uri.UnescapeDataString(pointer[1..]);
        return pointer.Length == 0
            ? []
            : [.. (pointer.StartsWith('/') ? pointer[1..] : pointer).Split('/').Select(segment => segment.Replace("~1", "/", StringComparison.Ordinal).Replace("~0", "~", StringComparison.Ordinal))];
    }

    // The element the pointer names, or null where it names nothing in the document.
    public static JsonElement? Resolve(JsonElement root, string pointer)
    {
        var at = root;
        foreach (var segment in Segments(pointer))
        {
            if (at.ValueKind == JsonValueKind.Object && at.TryGetProperty(segment, out var member))
                at = member;
            else if (at.ValueKind == JsonValueKind.Array && int.TryParse(segment, NumberStyles.None, CultureInfo.InvariantCulture, out var index)
                     && index < at.GetArrayLength())
                at = at[index];
            else
                return null;
        }
        return at;
    }

    // "$.items[0].name" for "/items/0/name": a segment is an index only where the
    // instance has an array there. The whole document stays empty.
    public static string ToJsonPath(JsonElement instance, string pointer)
    {
        var segments = Segments(pointer);
        if (segments.Length == 0)
            return string.Empty;
        var path = new StringBuilder("$");
        JsonElement? at = instance;
        foreach (var segment in segments)
        {
            if (at is { ValueKind: JsonValueKind.Array } array && int.TryParse(segment, NumberStyles.None, CultureInfo.InvariantCulture, out var index))
            {
                path.Append('[').Append(segment).Append(']');
                at = index < array.GetArrayLength() ? array[index] : null;
                continue;
            }
            if (segment.Length > 0 && (char.IsLetter(segment[0]) || segment[0] is '_' or '$') && segment.All(c => char.IsLetterOrDigit(c) || c is '_' or '$'))
                path.Append('.').Append(segment);
            else
                path.Append("['").Append(segment.Replace("\\", "\\\\", StringComparison.Ordinal).Replace("'", "\\'", StringComparison.Ordinal)).Append("']");
            at = at is { ValueKind: JsonValueKind.Object } parent && parent.TryGetProperty(segment, out var member) ? member : null;
        }
        return path.ToString();
    }
}
