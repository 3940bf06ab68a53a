namespace SylaZa.Infrastructure.Storage;

internal sealed partial class StoredJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
{
}
