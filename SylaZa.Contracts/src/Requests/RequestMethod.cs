using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SylaZa.Contracts.Requests;

/// <summary>Método HTTP de uma requisição; os métodos conhecidos são reconhecidos pelo nome.</summary>
[JsonConverter(typeof(RequestMethodJsonConverter))]
public sealed record RequestMethod
{
    private static readonly string[] KnownNames = ["GET", "POST", "PUT", "PATCH", "DELETE", "HEAD", "OPTIONS"];

    /// <summary>O nome do método, como é enviado.</summary>
    public required string Name { get; init; }

    /// <summary>Discriminados reconhecem o método; personalizados são repassados sem interpretação.</summary>
    public bool IsKnown => KnownNames.Contains(Name, StringComparer.Ordinal);

    public override string ToString() => Name;

    /// <summary>Reconhecidos na caixa em que chegue; os demais ficam como vieram.</summary>
    internal static RequestMethod Read(string name) =>
        Known.FirstOrDefault(known => string.Equals(known.Name, name, StringComparison.OrdinalIgnoreCase))
        ?? new RequestMethod { Name = name };

    public static RequestMethod Get { get; } = new() { Name = "GET" };
    public static RequestMethod Post { get; } = new() { Name = "POST" };
    public static RequestMethod Put { get; } = new() { Name = "PUT" };
    public static RequestMethod Patch { get; } = new() { Name = "PATCH" };
    public static RequestMethod Delete { get; } = new() { Name = "DELETE" };
    public static RequestMethod Head { get; } = new() { Name = "HEAD" };
    public static RequestMethod Options { get; } = new() { Name = "OPTIONS" };

    /// <summary>
    /// Declared after the seven properties on purpose: static initializers run in text order, so
    /// moving this list above them would fill it with nulls.
    /// </summary>
    public static IReadOnlyList<RequestMethod> Known { get; } = [Get, Post, Put, Patch, Delete, Head, Options];
}

/// <summary>Uma string no lugar do enum de método, no fio.</summary>
public sealed class RequestMethodJsonConverter : JsonConverter<RequestMethod>
{
    /// <summary>
    /// A JSON null is rejected with JsonException. Every other string, including an empty one, is
    /// accepted as a method name.
    /// </summary>
    public override RequestMethod Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        RequestMethod.Read(reader.GetString() ?? throw new JsonException("The method of a request is a name."));

    public override void Write(Utf8JsonWriter writer, RequestMethod value, JsonSerializerOptions options) =>
        writer.WriteStringValue(value.Name);
}
