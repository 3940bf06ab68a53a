using System.Text.Json;
using System.Text.Json.Serialization;
using SylaZa.Domain.Settings;

namespace SylaZa.Application.Settings;

/// <summary>
///     Reads the general settings, including those an earlier build of this application wrote.
/// </summary>
/// <remarks>
///     An earlier build kept only the collection that was last open, under "lastCollection". Where the file
///     has no list of open collections, that one collection is read as the list; the converter writes only the
///     list.
/// </remarks>
internal sealed class GeneralSettingsConverter : JsonConverter<GeneralSettings>
{
    /// <summary>
    ///     The collections that were open.
    /// </summary>
    private const string Open = "openCollections";

    /// <summary>
    ///     The one that was last open - a key only an earlier build wrote.
    /// </summary>
    private const string Last = "lastCollection";

    /// <summary>
    ///     Reads the general settings - the list of open collections, or else the earlier file's last one.
    /// </summary>
    public override GeneralSettings Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType is not JsonTokenType.StartObject)
        {
            throw new JsonException("The general settings are an object.");
        }

        List<Guid>? open = null;
        Guid? last = null;

        // The loop ends at the object's own end: nested values are stepped over by ReadIds or
        // Skip, so an EndObject seen here is always this object's.
        while (reader.Read() && reader.TokenType is not JsonTokenType.EndObject)
        {
            // After StartObject or a finished value the reader stands on a property name, so
            // GetString is a name here.
            string name = reader.GetString()!;
            // Moves onto the value, which each case below reads or skips whole.
            reader.Read();

            switch (name)
            {
                case Open:
                    open = ReadIds(ref reader);

                    break;

                // A null lastCollection is passed to the default case and skipped, so it leaves
                // last unset rather than failing in GetGuid.
                case Last when reader.TokenType is not JsonTokenType.Null:
                    last = reader.GetGuid();

                    break;

                default:
                    // Unknown keys are skipped with their whole value, so an object or array under
                    // one does not leave the reader inside it.
                    reader.Skip();

                    break;
            }
        }

        // A list, even an empty one, wins over lastCollection; with neither key, the defaults'
        // list is used. For example {"lastCollection": id} reads as a list holding just id.
        return new GeneralSettings
               {
                       OpenCollections = open ?? (last is { } only
                                                          ? [only]
                                                          : GeneralSettings.Default.OpenCollections)
               };
    }

    /// <summary>
    ///     Writes what general settings are now - the list of open collections only.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, GeneralSettings value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        writer.WriteStartArray(Open);

        foreach (Guid id in value.OpenCollections)
        {
            writer.WriteStringValue(id);
        }

        writer.WriteEndArray();
        writer.WriteEndObject();
    }

    /// <summary>
    ///     Reads the array of collection ids under a key.
    /// </summary>
    /// <param name="reader">The reader, at the array.</param>
    /// <returns>The ids it holds.</returns>
    private static List<Guid> ReadIds(ref Utf8JsonReader reader)
    {
        if (reader.TokenType is not JsonTokenType.StartArray)
        {
            throw new JsonException("The collections open are an array of ids.");
        }

        List<Guid> ids = [];

        while (reader.Read() && reader.TokenType is not JsonTokenType.EndArray)
        {
            // GetGuid throws where an element is not a string in GUID form, so one bad id fails
            // the whole read.
            ids.Add(reader.GetGuid());
        }

        return ids;
    }
}
