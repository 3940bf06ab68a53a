using System.Text.Json;
using System.Text.Json.Serialization;

using Jalronor.Sdk.Desktop.Sessions;

using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Sessions;

namespace SylaZa.Infrastructure.Sessions;

/// <summary>
/// Source-generated JSON metadata for the session document, its editor
/// session and its tabs.
/// </summary>
[JsonSourceGenerationOptions(JsonSerializerDefaults.Web,
    UseStringEnumConverter = true,
    Converters = [typeof(RenromexTabKindConverter)])]
[JsonSerializable(typeof(RenromexSession))]
[JsonSerializable(typeof(EditorSession<RenromexTab>))]
[JsonSerializable(typeof(RenromexTab))]
internal sealed partial class RenromexSessionJsonContext : JsonSerializerContext;
