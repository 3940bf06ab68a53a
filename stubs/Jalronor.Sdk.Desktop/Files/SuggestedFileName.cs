// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Files), not to be had: written from its callers.
using System.Net.Http.Headers;

namespace Jalronor.Sdk.Desktop.Files;

/// <summary>The name a file is offered under when it is saved: safe on every file system, with an
/// extension that fits its content type.</summary>
public static class SuggestedFileName
{
    private const string Unnamed = "download";

    /// <summary>Content types and the extensions that fit them, the first being the one given.</summary>
    private static readonly Dictionary<string, string[]> Extensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ["application/json"] = [".json"],
        ["application/zip"] = [".zip"],
        ["application/xml"] = [".xml"],
        ["text/xml"] = [".xml"],
        ["application/pdf"] = [".pdf"],
        ["application/javascript"] = [".js"],
        ["application/yaml"] = [".yaml", ".yml"],
        ["text/plain"] = [".txt", ".text", ".log"],
        ["text/html"] = [".html", ".htm"],
        ["text/css"] = [".css"],
        ["text/csv"] = [".csv"],
        ["text/javascript"] = [".js"],
        ["image/png"] = [".png"],
        ["image/jpeg"] = [".jpg", ".jpeg"],
        ["image/gif"] = [".gif"],
        ["image/webp"] = [".webp"],
        ["image/svg+xml"] = [".svg"],
    };

    /// <summary><paramref name="name"/> made safe, with the extension of <paramref name="contentType"/>
    /// added when it has none that fits.</summary>
    public static string From(string? name, string? contentType)
    {
        string safe = new([.. (name ?? string.Empty).Select(c => char.IsControl(c) || "<>:\"/\\|?*".Contains(c) ? '_' : c)]);
        safe = safe.Trim().TrimEnd('.');
        if (safe.Length == 0)
        {
            safe = Unnamed;
        }

        if (ExtensionsOf(contentType) is { } fitting
            && !fitting.Any(extension => safe.EndsWith(extension, StringComparison.OrdinalIgnoreCase)))
        {
            safe += fitting[0];
        }
        return safe;
    }

    /// <summary>The file name a <c>Content-Disposition</c> header gives, without any folders; null when it gives none.</summary>
    public static string? FromContentDisposition(string? header)
    {
        if (string.IsNullOrWhiteSpace(header) || !ContentDispositionHeaderValue.TryParse(header, out var disposition))
        {
            return null;
        }
        string? named = disposition.FileNameStar ?? disposition.FileName?.Trim('"');
        named = named is null ? null : Path.GetFileName(named.Replace('\\', '/').Split('/')[^1]);
        return string.IsNullOrWhiteSpace(named) ? null : named;
    }

    private static string[]? ExtensionsOf(string? contentType)
    {
        string? media = contentType?.Split(';')[0].Trim();
        if (string.IsNullOrEmpty(media))
        {
            return null;
        }
        if (Extensions.TryGetValue(media, out string[]? known))
        {
            return known;
        }
        return media.EndsWith("+json", StringComparison.OrdinalIgnoreCase) ? [".json"]
            : media.EndsWith("+xml", StringComparison.OrdinalIgnoreCase) ? [".xml"]
            : null;
    }
}
