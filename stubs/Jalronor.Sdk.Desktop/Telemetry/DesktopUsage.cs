// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Telemetry), not to be had: written from its callers.
// The maker's app reports usage to its server; that server is not to be had, so usage is kept on
// this machine only, in usage/<product>.jsonl under the app data folder, and sent nowhere.
using System.Reflection;
using System.Text.Json;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Jalronor.Sdk.Desktop.Telemetry;

/// <summary>The app's usage, noted once the app is built: one line per start, kept under the app data folder.</summary>
public sealed class DesktopUsage(DesktopUsageOptions options, IAppDataFolder folder, TimeProvider? clock = null, ILogger<DesktopUsage>? log = null)
{
    private int _started;

    /// <summary>The file the usage is kept in.</summary>
    public string FilePath => Path.Combine(folder.Path, "usage", options.Product + ".jsonl");

    /// <summary>Notes that the app started; later calls note nothing more.</summary>
    public void Start()
    {
        if (Interlocked.Exchange(ref _started, 1) == 1)
        {
            return;
        }
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            using var line = new MemoryStream();
            using (var writer = new Utf8JsonWriter(line))
            {
                writer.WriteStartObject();
                writer.WriteString("at", (clock ?? TimeProvider.System).GetUtcNow());
                writer.WriteString("event", "started");
                writer.WriteString("product", options.Product);
                writer.WriteString("version", Assembly.GetEntryAssembly()?.GetName().Version?.ToString());
                writer.WriteEndObject();
            }
            line.WriteByte((byte)'\n');
            using var file = new FileStream(FilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            file.Write(line.GetBuffer(), 0, (int)line.Length);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            (log ?? (ILogger)NullLogger.Instance).LogWarning(exception, "The usage could not be kept in {File}.", FilePath);
        }
    }
}

/// <summary>Which product the usage is kept for.</summary>
public sealed record DesktopUsageOptions(string Product);
