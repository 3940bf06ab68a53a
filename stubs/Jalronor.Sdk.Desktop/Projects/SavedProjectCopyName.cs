// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Projects), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>The names copies of saved projects are given.</summary>
public static class SavedProjectCopyName
{
    /// <summary><paramref name="name"/> cut to at most <paramref name="length"/> characters, never
    /// between the halves of a surrogate pair, and trimmed at its end.</summary>
    public static string Cut(string name, int length)
    {
        ArgumentNullException.ThrowIfNull(name);
        ArgumentOutOfRangeException.ThrowIfNegative(length);
        if (name.Length <= length)
        {
            return name;
        }
        int end = length > 0 && char.IsHighSurrogate(name[length - 1]) ? length - 1 : length;
        return name[..end].TrimEnd();
    }

    /// <summary>The name of a copy of <paramref name="name"/>: "name (copy)", then "name (copy 2)" and
    /// on, the first that no name in <paramref name="taken"/> holds (ignoring case), cut to fit.</summary>
    internal static string Of(string name, IEnumerable<string> taken)
    {
        var used = taken.ToHashSet(StringComparer.OrdinalIgnoreCase);
        for (int number = 1; ; number++)
        {
            string suffix = number == 1 ? " (copy)" : $" (copy {number})";
            string candidate = Cut(name, SavedProjectName.MaximumLength - suffix.Length) + suffix;
            if (!used.Contains(candidate))
            {
                return candidate;
            }
        }
    }
}
