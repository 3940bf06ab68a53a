namespace SylaZa.Domain.Requests;

/// <summary>
/// The media type a file part is sent as when the author names none, told by the file's extension,
/// and the name the file goes out under.
/// </summary>
public static class FileMediaTypes
{
    /// <summary>What a file of an unknown extension is sent as, as curl does.</summary>
    public const string Unknown = "application/octet-stream";

    private static readonly Dictionary<string, string> ByExtension = new(StringComparer.OrdinalIgnoreCase)
    {
        [".json"] = "application/json",
        [".xml"] = "application/xml",
        [".txt"] = "text/plain",
        [".csv"] = "text/csv",
        [".htm"] = "text/html",
        [".html"] = "text/html",
        [".css"] = "text/css",
        [".js"] = "text/javascript",
        [".md"] = "text/markdown",
        [".yaml"] = "application/yaml",
        [".yml"] = "application/yaml",
        [".pdf"] = "application/pdf",
        [".zip"] = "application/zip",
        [".gz"] = "application/gzip",
        [".png"] = "image/png",
        [".jpg"] = "image/jpeg",
        [".jpeg"] = "image/jpeg",
        [".gif"] = "image/gif",
        [".webp"] = "image/webp",
        [".svg"] = "image/svg+xml",
        [".bmp"] = "image/bmp",
        [".ico"] = "image/x-icon",
        [".mp3"] = "audio/mpeg",
        [".wav"] = "audio/wav",
        [".mp4"] = "video/mp4",
        [".webm"] = "video/webm",
    };

    /// <summary>The media type of the file at <paramref name="path"/>, or <see cref="Unknown"/>.</summary>
    public static string Of(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        return ByExtension.GetValueOrDefault(Path.GetExtension(NameOf(path)), Unknown);
    }

    /// <summary>The file's name without its folders, whichever separator the path was written with.</summary>
    public static string NameOf(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        return path[(path.LastIndexOfAny(['/', '\\']) + 1)..];
    }
}
