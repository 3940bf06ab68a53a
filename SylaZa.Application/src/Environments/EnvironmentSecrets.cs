using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace SylaZa.Application.Environments;

/// <summary>
/// The kept copy of an environment's secret variables' values — one map per environment, a JSON object of name to value.
/// </summary>
internal static class EnvironmentSecrets
{
    /// <summary>
    /// Reads a kept copy's values — empty when the copy isn't there or doesn't read.
    /// </summary>
    /// <param name="kept">The kept copy as a string (empty when the copy isn't there).</param>
    internal static IReadOnlyDictionary<string, string> Read(string kept)
    {
        // An empty string stands for no kept copy and yields an empty map without parsing.
        if (kept.Length == 0)
        {
            return new Dictionary<string, string>();
        }
        try
        {
            // A kept copy of the JSON literal null deserializes to null, so it also comes back as
            // an empty map.
            return JsonSerializer.Deserialize<Dictionary<string, string>>(kept) ?? new Dictionary<string, string>();
        }
        catch (JsonException)
        {
            // Text that doesn't parse as a string-to-string object gives an empty map instead of
            // throwing.
            return new Dictionary<string, string>();
        }
    }

    /// <summary>A new kept copy's text, from the name-to-value map of the secret variables the environment keeps.</summary>
    /// <param name="values">The values, under the variables' names.</param>
    internal static string Write(IEnumerable<KeyValuePair<string, string>> values) =>
        JsonSerializer.Serialize(values.ToDictionary(value => value.Key, value => value.Value, StringComparer.Ordinal));
}
