using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Responses;

/// <summary>A message identified by its key, localized later and possibly composed. It can always expose its key.</summary>
internal sealed record Said(string Key, params object[] Arguments)
{
    /// <summary>Keys required to translate this message and every composed message.</summary>
    public IReadOnlyList<string> Keys
    {
        // The composed messages are walked depth first, so the outer key always comes first,
        // followed by each nested key in argument order. Duplicates are kept.
        get
        {
            var keys = new List<string> { Key };
            keys.AddRange(Arguments.OfType<Said>().SelectMany(inner => inner.Keys));
            return [.. keys];
        }
    }

    /// <param name="text">The shared language in use.</param>
    /// <returns>The message in the language of this text.</returns>
    public string In(IStringLocalizer text)
        => text[Key, Arguments.Select(argument => argument is Said said ? said.In(text) : argument).ToArray()];

    /// <summary>Space-separated keys contained by a message, or null if the message is absent.</summary>
    /// <param name="said">The message, which can be absent.</param>
    public static string? KeysOf(Said? said) => said is null ? null : string.Join(' ', said.Keys);
}
