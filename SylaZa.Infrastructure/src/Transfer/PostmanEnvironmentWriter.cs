/*
 * Serialises an EnvironmentFile to indented UTF-8 Postman environment JSON with no BOM. It writes
 * each variable's key, value, type and enabled flag in that order and always sets the scope to
 * "environment".
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using SylaZa.Application.Transfer;

namespace SylaZa.Infrastructure.Transfer;

/// <summary>Postman environment/globals export JSON'u olarak yazar.</summary>
public sealed class PostmanEnvironmentWriter : IEnvironmentFileWriter
{
    private const string FileSuffix = ".postman_environment.json";

    /// <inheritdoc />
    public string FileNameOf(string environmentName)
    {
        ArgumentNullException.ThrowIfNull(environmentName);
        // The name is used as given with no cleaning, so "Dev" gives
        // "Dev.postman_environment.json".
        return environmentName + FileSuffix;
    }

    /// <inheritdoc />
    public byte[] Write(EnvironmentFile environment)
    {
        ArgumentNullException.ThrowIfNull(environment);
        using var stream = new MemoryStream();
        // The writer is disposed at the end of this block, which flushes its buffered output into
        // the stream. Reading the stream before then could return incomplete JSON.
        using (var writer = new Utf8JsonWriter(stream, Indented))
        {
            writer.WriteStartObject();
            writer.WriteString(PostmanEnvironmentFormat.Name, environment.Name);
            writer.WriteStartArray(PostmanEnvironmentFormat.Values);
            foreach (var variable in environment.Variables)
            {
                writer.WriteStartObject();
                writer.WriteString(PostmanEnvironmentFormat.Key, variable.Key);
                writer.WriteString(PostmanEnvironmentFormat.Value, variable.Value);
                writer.WriteString(
                    PostmanEnvironmentFormat.Type,
                    variable.Secret
                        ? PostmanEnvironmentFormat.SecretType
                        : PostmanEnvironmentFormat.DefaultType
                );
                writer.WriteBoolean(PostmanEnvironmentFormat.Enabled, variable.Enabled);
                writer.WriteEndObject();
            }

            writer.WriteEndArray();
            writer.WriteString(PostmanEnvironmentFormat.Scope, PostmanEnvironmentFormat.EnvironmentScope);
            writer.WriteEndObject();
        }

        return stream.ToArray();
    }

    private static readonly JsonWriterOptions Indented = new()
    {
        Indented = true,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };
}
