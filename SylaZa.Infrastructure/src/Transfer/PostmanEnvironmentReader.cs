/*
 * Turns a Postman environment or globals export into an EnvironmentFile, or returns null when the
 * bytes are not one. Read and ReadGlobals share one path: strip a leading UTF-8 BOM, parse
 * leniently, check the root shape and scope, then convert each entry in "values" with Variable and
 * TextOf. Any malformed part, from invalid JSON to a single bad entry, makes the whole result null
 * rather than a partial file.
 */
using System.Text.Json;
using SylaZa.Application.Transfer;

namespace SylaZa.Infrastructure.Transfer;

/// <summary>Postman environment/globals export JSON'unu okur.</summary>
public sealed class PostmanEnvironmentReader : IEnvironmentFileReader
{
    /// <summary>Okunan JSON Postman environment beyanı değilse null döner.</summary>
    public EnvironmentFile? Read(ReadOnlyMemory<byte> content) => Read(content, globals: false);

    /// <summary>Okunan JSON Postman globals beyanı değilse null döner.</summary>
    public EnvironmentFile? ReadGlobals(ReadOnlyMemory<byte> content) =>
        Read(content, globals: true);

    // Postman export'ları genelde UTF-8 BOM'lu üretilir; BOM JSON okumada hataya neden olur.
    private static EnvironmentFile? Read(ReadOnlyMemory<byte> content, bool globals)
    {
        var trimmed = content;
        if (trimmed.Span.StartsWith(PostmanEnvironmentFormat.Mark))
        {
            trimmed = trimmed[PostmanEnvironmentFormat.Mark.Length..];
        }

        try
        {
            // The document must stay alive until Environment returns, because the JsonElements it
            // hands out become unusable once it is disposed. Every string is copied out with
            // GetString or GetRawText before that happens.
            using var document = JsonDocument.Parse(trimmed, Lenient);
            return Environment(document.RootElement, globals);
        }
        catch (JsonException)
        {
            // Invalid JSON gives null like any other input that is not an environment, so callers
            // only need to test one outcome.
            return null;
        }
    }

    private static EnvironmentFile? Environment(JsonElement root, bool globals)
    {
        if (
            root.ValueKind != JsonValueKind.Object
            || !root.TryGetProperty(PostmanEnvironmentFormat.Values, out var values)
            || values.ValueKind != JsonValueKind.Array
        )
        {
            return null;
        }

        // A missing scope is accepted. A present scope must be the string "environment".
        // ReadGlobals also accepts "globals", so it takes environment files too, while Read
        // rejects a globals file.
        if (root.TryGetProperty(PostmanEnvironmentFormat.Scope, out var scope)
            && (
                scope.ValueKind != JsonValueKind.String
                || (
                    !scope.ValueEquals(PostmanEnvironmentFormat.EnvironmentScope)
                    && (!globals || !scope.ValueEquals(PostmanEnvironmentFormat.GlobalsScope))
                )
            ))
        {
            return null;
        }

        var variables = new List<EnvironmentFileVariable>(values.GetArrayLength());
        foreach (var item in values.EnumerateArray())
        {
            var variable = Variable(item);
            if (variable is null) return null;   // bozuk bir giriş → hiç yoktan 'içe aktarılan env' diye basmayalım
            variables.Add(variable);
        }

        return new EnvironmentFile
        {
            Name = root.TryGetProperty(PostmanEnvironmentFormat.Name, out var name)
                   && name.ValueKind == JsonValueKind.String ? name.GetString() ?? string.Empty : string.Empty,
            Variables = variables,
        };
    }

    private static EnvironmentFileVariable? Variable(JsonElement value)
    {
        if (
            value.ValueKind != JsonValueKind.Object
            || !value.TryGetProperty(PostmanEnvironmentFormat.Key, out var keyElement)
            || keyElement.ValueKind != JsonValueKind.String
        )
        {
            return null;
        }

        // Only the exact string "secret" marks a secret; "default", any other string or a
        // non-string type does not.
        var secret = value.TryGetProperty(PostmanEnvironmentFormat.Type, out var type)
                     && type.ValueKind == JsonValueKind.String
                     && type.ValueEquals(PostmanEnvironmentFormat.SecretType);
        // Only a literal JSON false disables a variable. A missing property, true or the string
        // "false" all leave it enabled.
        var enabled = !value.TryGetProperty(PostmanEnvironmentFormat.Enabled, out var enabledElement)
                      || enabledElement.ValueKind != JsonValueKind.False;
        return new EnvironmentFileVariable
        {
            Key = keyElement.GetString() ?? string.Empty,
            Value = value.TryGetProperty(PostmanEnvironmentFormat.Value, out var val) ? TextOf(val) : string.Empty,
            Secret = secret,
            Enabled = enabled,
        };
    }

    /// <summary>
    /// Numbers keep their source text, so 1.50 stays "1.50" rather than becoming "1.5". Null,
    /// arrays and objects become an empty value.
    /// </summary>
    private static string TextOf(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.String => value.GetString() ?? string.Empty,
        JsonValueKind.Number => value.GetRawText(),
        JsonValueKind.True => "true",
        JsonValueKind.False => "false",
        _ => string.Empty,
    };

    private static readonly JsonDocumentOptions Lenient = new()
    {
        AllowTrailingCommas = true,
        CommentHandling = JsonCommentHandling.Skip,
    };
}
