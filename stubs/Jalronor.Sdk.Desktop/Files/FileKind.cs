// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Files), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Files;

/// <summary>A kind of file a picker offers: its label and the extensions it takes (each with its dot).</summary>
public sealed record FileKind(string Label, IReadOnlyList<string> Extensions)
{
    /// <summary>Any file at all: no extension is asked for.</summary>
    public static FileKind Any { get; } = new("*", []);

    /// <summary>Whether <paramref name="path"/> is of this kind.</summary>
    public bool Takes(string path) =>
        Extensions.Count == 0 || Extensions.Any(extension => path.EndsWith(extension, StringComparison.OrdinalIgnoreCase));
}
