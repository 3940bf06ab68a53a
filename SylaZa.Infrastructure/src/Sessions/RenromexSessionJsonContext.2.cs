using System.Text.Json;
using System.Text.Json.Serialization;
using SylaZa.Contracts.Sessions;
using Jalronor.Sdk.Desktop.Sessions;

namespace SylaZa.Infrastructure.Sessions;

/// <summary>
/// Source-generated JSON metadata for <see cref="EditorSession{TTab}"/>&lt;<see cref="RenromexTab"/>&gt;
/// (trimming friendly; no runtime reflection needed). Types reachable from the
/// registered roots get their metadata generated as well. <see cref="RenromexTabKindConverter"/>
/// is registered through the options' <c>Converters</c>, and enums are written as strings.
/// </summary>
[JsonSourceGenerationOptions(JsonSerializerDefaults.Web, UseStringEnumConverter = true, Converters = [typeof(RenromexTabKindConverter)])]
[JsonSerializable(typeof(RenromexSession))]
[JsonSerializable(typeof(EditorSession<RenromexTab>))]
[JsonSerializable(typeof(RenromexTab))]
internal sealed partial class RenromexSessionJsonContext : JsonSerializerContext;
