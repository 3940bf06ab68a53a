/*
 * Finds an icon's light and dark SVG text by a slash-separated name, and keeps each pair after its
 * first read. The public constructor reads the assembly's embedded resources that carry the icons
 * prefix, while the internal one takes any reader that gives null for a missing file. Glyph checks
 * the name's shape before any lookup, and an icon lacking either file throws instead of being
 * kept.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.RegularExpressions;

using Jalronor.Sdk.Ui.Primitives.Icons;

namespace SylaZa.Ui.Primitives.Icons;

/// <summary>
/// The icons the host carries, as resources embedded in its library.
///
/// <para>Embedded, and so put among the host's own by .NET and by WASM alike.</para>
/// </summary>
internal sealed partial class IconSet : IIconSet
{
    const string TheEmbeddedIcons = "SylaZa.Ui.icons/";

    readonly Func<string, string?> _file;
    readonly ConcurrentDictionary<string, IconGlyph> _read = new(StringComparer.Ordinal);

    public IconSet()
        : this(Embedded(typeof(IconSet).Assembly))
    {
    }

    internal IconSet(Func<string, string?> file)
    {
        ArgumentNullException.ThrowIfNull(file);
        _file = file;
    }

    public IconGlyph Glyph(string name)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);

        if (!AName().IsMatch(name))
        {
            throw new ArgumentException(
                $"'{name}' is not a name of the set of icons: a name is a path of segments of letters, digits, '-' and '_', separated by '/', with no extension.",
                nameof(name));
        }

        // Read runs only for a name not yet held; if it throws, nothing is stored, so a later call
        // tries again.
        return _read.GetOrAdd(name, Read);
    }

    IconGlyph Read(string name)
    {
        var light = _file($"{name}-light.svg");
        var dark = _file($"{name}-dark.svg");

        if (light is null || dark is null)
        {
            throw new InvalidOperationException(
                $"No icon named '{name}' is carried by the library: it needs icons/{name}-light.svg and " +
                $"icons/{name}-dark.svg under wwwroot.");
        }

        return new IconGlyph { Light = light, Dark = dark };
    }

    static Func<string, string?> Embedded(Assembly assembly)
    {
        var names = assembly.GetManifestResourceNames()
            .Where(resource => resource.StartsWith(TheEmbeddedIcons, StringComparison.Ordinal))
            .ToDictionary(
                resource => resource[TheEmbeddedIcons.Length..].Replace('\\', '/'),
                resource => resource,
                StringComparer.Ordinal);

        return path =>
        {
            if (!names.TryGetValue(path, out var resource))
            {
                return null;
            }

            using var stream = assembly.GetManifestResourceStream(resource);
            using var reader = new StreamReader(stream!);
            return reader.ReadToEnd();
        };
    }

    /// <summary>
    /// Each segment must start with a letter, digit or '_', so "general/show" passes but "-x",
    /// "a//b" and "show.svg" fail.
    /// </summary>
    [GeneratedRegex("^[A-Za-z0-9_][A-Za-z0-9_-]*(/[A-Za-z0-9_][A-Za-z0-9_-]*)*$")]
    private static partial Regex AName();
}
