// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Jalronor.Sdk.Domain.Identifiers;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>The saved projects of one kind as their store's file holds them.</summary>
internal sealed record SavedProjectsDocument<T>(IReadOnlyList<SavedProject<T>> Projects)
    where T : class, ISavedProjectDetails;

/// <summary>
/// The layout of a saved projects file:
/// <c>{ "kind": "...", "projects": [ { "id", "name", "color", "createdAt", "details" } ] }</c>, the details
/// in the layout of their own type. A file in any other layout is handed to the legacy reader, when there
/// is one; one that neither reads is unreadable.
/// </summary>
internal sealed class SavedProjectsJson<T>(string kind, JsonTypeInfo<T> details, ISavedProjectsLegacyReader<T>? legacy)
    : JsonConverter<SavedProjectsDocument<T>>
    where T : class, ISavedProjectDetails
{
    /// <summary>The type info a <see cref="Storage.DesktopJsonFile{T}"/> reads and writes the file with.</summary>
    public static JsonTypeInfo<SavedProjectsDocument<T>> TypeInfo(string kind, JsonTypeInfo<T> details, ISavedProjectsLegacyReader<T>? legacy)
    {
        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            WriteIndented = true,
            TypeInfoResolver = JsonTypeInfoResolver.Combine(),
        };
        return JsonMetadataServices.CreateValueInfo<SavedProjectsDocument<T>>(options, new SavedProjectsJson<T>(kind, details, legacy));
    }

    public override SavedProjectsDocument<T> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using JsonDocument document = JsonDocument.ParseValue(ref reader);
        JsonElement root = document.RootElement;
        if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("projects", out JsonElement projects)
            && projects.ValueKind == JsonValueKind.Array)
        {
            return new SavedProjectsDocument<T>([.. projects.EnumerateArray().Select(Project)]);
        }
        if (legacy is not null && legacy.TryRead(root, out IReadOnlyList<SavedProject<T>>? earlier))
        {
            return new SavedProjectsDocument<T>(earlier);
        }
        throw new JsonException($"The file holds no saved projects of the kind {kind}.");
    }

    public override void Write(Utf8JsonWriter writer, SavedProjectsDocument<T> value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        writer.WriteString("kind", kind);
        writer.WriteStartArray("projects");
        foreach (SavedProject<T> project in value.Projects)
        {
            writer.WriteStartObject();
            writer.WriteString("id", project.Id.ToCanonicalString());
            writer.WriteString("name", project.Name.Value);
            if (project.ChosenColor is { } color)
            {
                writer.WriteString("color", color.ToString());
            }
            writer.WriteString("createdAt", project.CreatedAt);
            writer.WritePropertyName("details");
            JsonSerializer.Serialize(writer, project.Details, details);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
        writer.WriteEndObject();
    }

    /// <summary>One project; any part that does not read makes the whole file unreadable.</summary>
    private SavedProject<T> Project(JsonElement element)
    {
        if (element.ValueKind != JsonValueKind.Object
            || !Identifier.TryParse(Text(element, "id"), out SavedProjectId id)
            || !SavedProjectName.TryParse(Text(element, "name"), out SavedProjectName? name, out _)
            || !element.TryGetProperty("createdAt", out JsonElement created) || !created.TryGetDateTimeOffset(out DateTimeOffset createdAt)
            || !element.TryGetProperty("details", out JsonElement detailsElement)
            || detailsElement.Deserialize(details) is not { } read)
        {
            throw new JsonException("A saved project does not read.");
        }

        IdentityColor? color = null;
        if (Text(element, "color") is { } written)
        {
            color = Enum.TryParse(written, ignoreCase: false, out IdentityColor known) && Enum.IsDefined(known)
                ? known
                : throw new JsonException($"'{written}' is no colour of a saved project.");
        }
        return SavedProject<T>.Create(id, name, read, createdAt).Recolored(color);
    }

    private static string? Text(JsonElement element, string name) =>
        element.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
}
