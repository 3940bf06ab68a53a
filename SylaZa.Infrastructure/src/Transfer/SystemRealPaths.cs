/*
 * Resolves a path to its final target by finding the first symbolic link along it and substituting
 * that link's target. It repeats this until a walk from the root finds no link.
 */
using SylaZa.Application.Transfer;

namespace SylaZa.Infrastructure.Transfer;

/// <summary>Dosya-sistemi sembolik bağlantılarına göre bir yolu çözen güvenlik sınırı.</summary>
public sealed class SystemRealPaths : IRealPaths
{
    public const int MaximumLinks = 40;

    public string? Resolve(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        var full = Path.GetFullPath(path);
        // Each pass follows one link, so a path needing 40 link steps still resolves, while one
        // needing 41, such as a link cycle, returns null.
        for (var iteration = 0; iteration <= MaximumLinks; iteration++)
        {
            var followed = Followed(full);
            if (followed is null)
            {
                return full;
            }
            full = followed;
        }

        return null;
    }

    private static string? Followed(string full)
    {
        var root = Path.GetPathRoot(full) ?? string.Empty;
        var rest = full[root.Length..].Split(
            Path.DirectorySeparatorChar,
            StringSplitOptions.RemoveEmptyEntries
        );
        var walked = root;
        for (var index = 0; index < rest.Length; index++)
        {
            walked = Path.Combine(walked, rest[index]);
            FileSystemInfo part = Directory.Exists(walked)
                ? new DirectoryInfo(walked)
                : new FileInfo(walked);
            // A component that does not exist and is not a link ends the walk, and Resolve returns
            // the current path unchanged.
            if (!part.Exists && part is FileInfo && !IsLink(walked))
            {
                return null;
            }

            if (part.LinkTarget is { } target)
            {
                // A relative target resolves against the link's parent: if /a/b points to ../x,
                // the path /a/b/c becomes /x/c.
                var resolved = Path.GetFullPath(target, Path.GetDirectoryName(walked) ?? root);
                return Path.Combine([resolved, .. rest[(index + 1)..]]);
            }
        }

        return null;
    }

    private static bool IsLink(string path)
    {
        try
        {
            return File.GetAttributes(path).HasFlag(FileAttributes.ReparsePoint);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }
}
