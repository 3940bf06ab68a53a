using System.Text.Json;
using System.Text.Json.Serialization;

using SylaZa.Contracts.Sessions;

namespace SylaZa.Infrastructure.Sessions;

/// <summary>
/// AOT-safe source-generated metadata for saved session documents.
/// </summary>
[JsonSourceGenerationOptions(
    JsonSerializerDefaults.Web,
    UseStringEnumConverter = true,
    Converters = new[] { typeof(RenromexTabKindConverter) })]
[JsonSerializable(typeof(RenromexSession))]
[JsonSerializable(typeof(Jalronor.Sdk.Desktop.Sessions.EditorSession<RenromexTab>))]
[JsonSerializable(typeof(RenromexTab))]
internal sealed partial class RenromexSessionJsonContext : JsonSerializerContext
{
}

/// <summary>
/// Saved session documents keep the wire spelling of the tab kind: the bare
/// camelCase value, with integer values refused.
/// </summary>
internal sealed class RenromexTabKindConverter : JsonStringEnumConverter<RenromexTabKind>
{
    /// <summary>
    /// The explicit converter overrides the context-wide string enum option, so tab kinds are
    /// written as camelCase names and a numeric kind in a saved file fails to deserialize.
    /// </summary>
    public RenromexTabKindConverter()
        : base(JsonNamingPolicy.CamelCase, allowIntegerValues: false)
    {
    }
}
