// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.OAuth.Tokens), not to be had: written from its callers.
using System.Text.Json.Serialization;

namespace Jalronor.Sdk.Desktop.OAuth.Tokens;

/// <summary>The shape tokens are kept in.</summary>
[JsonSourceGenerationOptions(System.Text.Json.JsonSerializerDefaults.Web)]
[JsonSerializable(typeof(OAuthToken))]
internal sealed partial class OAuthTokenJsonContext : JsonSerializerContext;
