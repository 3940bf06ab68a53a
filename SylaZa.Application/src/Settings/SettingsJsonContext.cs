using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using SylaZa.Domain.Sessions;
using SylaZa.Domain.Settings;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.Windows;

namespace SylaZa.Application.Settings;

// Source-generated serialization for the settings documents. Naming and
// value conversion (enums as strings) follow the options below.

[JsonSourceGenerationOptions(JsonSerializerDefaults.Web,
  UseStringEnumConverter = true, IgnoreReadOnlyProperties = true,
  Converters = [typeof(GeneralSettingsConverter)])]
[JsonSerializable(typeof(GeneralSettings))]
[JsonSerializable(typeof(NetworkSettings))]
[JsonSerializable(typeof(WindowPlaces))]
[JsonSerializable(typeof(EarlierGeneralChoice))]
[JsonSerializable(typeof(ReopeningWritten))]
internal sealed partial class SettingsJsonContext : JsonSerializerContext {}
