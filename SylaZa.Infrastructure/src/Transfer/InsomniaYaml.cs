using System.Buffers;
using System.Text.RegularExpressions;
using System.Text.Json;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;

namespace SylaZa.Infrastructure.Transfer;

/// <summary>
/// Reads the exports Insomnia writes as YAML and hands them on as a JSON document.
/// Quoted scalars stay text; plain scalars become null, booleans or numbers where they
/// read as such, and text otherwise. Mapping keys that are not scalars are skipped.
///
/// The budgets are bounds: a document deeper than the depth or larger than the node
/// count is refused.
/// </summary>
internal static partial class InsomniaYaml
{
    public const int MaximumDepth = 128;

    public const int MaximumNodes = 1_000_000;

    /// <summary>
    /// The document as a JSON document, or nothing when the text is not YAML, holds no
    /// document, or exceeds the declared budgets. The caller decides what nothing means.
    /// </summary>
    public static JsonDocument? Read(string text)
    {
        var stream = new YamlStream();

        try
        {
            stream.Load(new StringReader(text));
        }
        catch (Exception exception) when (exception is YamlException or ArgumentException)
        {
            return null;
        }

        if (stream.Documents.Count == 0) return null;

        ArrayBufferWriter<byte> buffer = new();
        // The writer allows one level more than the budget, since Write accepts depth equal to
        // MaximumDepth.
        using (Utf8JsonWriter writer = new(buffer, new JsonWriterOptions { MaxDepth = MaximumDepth + 1 }))
        {
            int budget = MaximumNodes;

            // Only the first document of a multi-document stream is read; the rest are ignored.
            if (!Write(writer, stream.Documents[0].RootNode, depth: 0, ref budget)) return null;
        }

        // The same depth allowance applies on parsing, so every written document parses back.
        return JsonDocument.Parse(buffer.WrittenMemory, new JsonDocumentOptions { MaxDepth = MaximumDepth + 1 });
    }

    private static bool Write(Utf8JsonWriter writer, YamlNode node, int depth, ref int budget)
    {
        // The budget is decremented before the check, so exactly MaximumNodes nodes are accepted
        // and the next one fails.
        if (depth > MaximumDepth || --budget < 0) return false;

        switch (node)
        {
            case YamlMappingNode mapping:
                writer.WriteStartObject();
                // Keys that are not scalars, or scalars without a value, are dropped with their
                // values, which are then neither written nor counted.
                foreach ((YamlNode key, YamlNode value) in mapping.Children)
                    if (key is YamlScalarNode { Value: { } name })
                    {
                        writer.WritePropertyName(name);

                        // A failure deep inside stops at once; the half-written JSON is discarded
                        // by the caller returning null.
                        if (!Write(writer, value, depth + 1, ref budget)) return false;
                    }
                writer.WriteEndObject();
                return true;

            case YamlSequenceNode sequence:
                writer.WriteStartArray();
                foreach (YamlNode element in sequence.Children)
                    if (!Write(writer, element, depth + 1, ref budget)) return false;
                writer.WriteEndArray();
                return true;

            case YamlScalarNode scalar:
                WriteScalar(writer, scalar);
                return true;

            default:
                writer.WriteNullValue();
                return true;
        }
    }

    private static void WriteScalar(Utf8JsonWriter writer, YamlScalarNode scalar)
    {
        string text = scalar.Value ?? string.Empty;

        // Quoted or block scalars stay text even when they read "true" or "42".
        if (scalar.Style != ScalarStyle.Plain)
        {
            writer.WriteStringValue(text);
            return;
        }

        switch (text)
        {
            // An empty plain scalar, as in "key:" with nothing after it, becomes null.
            case "~" or "null" or "Null" or "NULL" or "":
                writer.WriteNullValue();
                return;

            case "true" or "True" or "TRUE":
                writer.WriteBooleanValue(true);
                return;

            case "false" or "False" or "FALSE":
                writer.WriteBooleanValue(false);
                return;
        }

        // Only JSON number syntax is written raw, so "0x1F", "1_000", ".5" or "+1" stay text and
        // the raw JSON stays valid.
        if (ANumber().IsMatch(text))
        {
            writer.WriteRawValue(text);
            return;
        }

        writer.WriteStringValue(text);
    }

    [GeneratedRegex(@"^-?(0|[1-9][0-9]*)(\.[0-9]+)?([eE][-+]?[0-9]+)?$", RegexOptions.CultureInvariant)]
    private static partial Regex ANumber();
}
