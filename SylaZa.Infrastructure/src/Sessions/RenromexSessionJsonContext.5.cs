namespace SylaZa.Infrastructure.Sessions;

using System.Text.Json;
using System.Text.Json.Serialization;
using SylaZa.Contracts.Sessions;
using Jalronor.Sdk.Desktop.Sessions;

/// <summary>
/// System.Text.Json source-generated context for the renromex file format.
/// </summary>
[JsonSourceGenerationOptions(
    JsonSerializerDefaults.Web,
    UseStringEnumConverter = true,
    Converters = new[] { typeof(RenromexTabKindConverter) })]
[JsonSerializable(typeof(EditorSession<RenromexTab>))]
[JsonSerializable(typeof(RenromexSession))]
[JsonSerializable(typeof(RenromexTab))]
internal sealed partial class RenromexSessionJsonContext : JsonSerializerContext
{
}
