// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Storage), not to be had: written from its callers.
using System.Text.Json.Serialization;

namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>The shapes the stand-in's own files are written in.</summary>
[JsonSourceGenerationOptions(System.Text.Json.JsonSerializerDefaults.Web, WriteIndented = true)]
[JsonSerializable(typeof(Dictionary<string, string>))]
internal sealed partial class StorageJsonContext : JsonSerializerContext;
