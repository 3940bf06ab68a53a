/*
 * Extension helpers that read optional Postman JSON properties loosely. They treat a missing
 * property, a JSON null and a non-object parent the same way, and they turn scalar values into
 * text.
 */
using System.Text.Json;

namespace SylaZa.Infrastructure.Transfer;

internal static class PostmanJson
{
    public static JsonElement? Property(this JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object
        && element.TryGetProperty(name, out var value)
        && value.ValueKind != JsonValueKind.Null
            ? value
            : null;

    public static IEnumerable<JsonElement> Array(this JsonElement element, string name) =>
        Property(element, name) is { ValueKind: JsonValueKind.Array } value
            ? value.EnumerateArray()
            : [];

    public static string? Text(this JsonElement element, string name) =>
        Property(element, name) is { } value ? TextOf(value) : null;

    /// <summary>
    /// An object is unwrapped through its "content" property, recursively, so
    /// {"content":{"content":"x"}} yields "x"; arrays yield null.
    /// </summary>
    public static string? TextOf(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.String => value.GetString(),
        JsonValueKind.Number => value.GetRawText(),
        JsonValueKind.True => "true",
        JsonValueKind.False => "false",
        // Postman herhangi bir değerde content nesnesi taşıyabilir; düz metni onu açarak alırız.
        JsonValueKind.Object => Text(value, "content"),
        _ => null,
    };

    public static bool IsTrue(this JsonElement element, string name) =>
        Property(element, name) is { ValueKind: JsonValueKind.True };

    /// <summary>
    /// The letter check rejects numeric text such as "1", which Enum.TryParse would otherwise
    /// accept. IsDefined rejects values with no named member, such as combined flags.
    /// </summary>
    public static TEnum? Named<TEnum>(this JsonElement element, string name)
        where TEnum : struct, Enum =>
        Text(element, name) is { Length: > 0 } text
        && char.IsLetter(text[0])
        && Enum.TryParse<TEnum>(text, ignoreCase: true, out var value)
        && Enum.IsDefined(value)
            ? value
            : null;
}
