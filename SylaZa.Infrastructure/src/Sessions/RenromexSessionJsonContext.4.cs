using System.Text.Json;
using System.Text.Json.Serialization;
using SylaZa.Contracts.Assertions;
using SylaZa.Contracts.Extraction;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Sessions;
using Jalronor.Sdk.Desktop.Sessions;

namespace SylaZa.Infrastructure.Sessions;

// Serialization context for the session and its tabs. The concrete generic
// EditorSession<RenromexTab> is listed so the source generator emits metadata for it.

[JsonSourceGenerationOptions(
    JsonSerializerDefaults.Web,
    Converters = [typeof(RenromexTabKindConverter)],
    UseStringEnumConverter = true)]
[JsonSerializable(typeof(EditorSession<RenromexTab>))]
[JsonSerializable(typeof(RenromexSession))]
[JsonSerializable(typeof(RenromexTab))]
internal sealed partial class RenromexSessionJsonContext : JsonSerializerContext;
