using SylaZa.Application.Cookies;
using SylaZa.Domain.Cookies;
using SylaZa.Infrastructure.Storage;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Domain.Identifiers;
using Microsoft.Extensions.Logging;

namespace SylaZa.Infrastructure.Cookies;

/// <summary>
/// The cookie jar of one collection, one JSON file under the app data folder.
/// </summary>
/// <remarks>
/// <para>
/// The store reads and writes a jar whole, a whole jar at a time. A write to a file that has
/// never had a jar creates the file. <see cref="CookieJarRecord"/> is that jar's document.
/// </para>
/// </remarks>
public sealed class CookieJarFile : ICookieJarStore
{
    /// <summary>The folder, under the application data folder, that holds the collections' jars.</summary>
    public const string FolderName = "cookies";

    private readonly IAppDataFolder _folder;
    private readonly TimeProvider _clock;
    private readonly ILogger<CookieJarFile> _log;

    /// <summary>Creates a store over an application's data folder.</summary>
    public CookieJarFile(IAppDataFolder folder, TimeProvider clock, ILogger<CookieJarFile> log)
    {
        ArgumentNullException.ThrowIfNull(folder);
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(log);
        _folder = folder;
        _clock = clock;
        _log = log;
    }

    /// <inheritdoc />
    public async Task<CookieJar> ReadAsync(SavedProjectId collection, CancellationToken cancellationToken)
    {
        var document = await FileOf(collection).ReadAsync(cancellationToken).ConfigureAwait(false);
        return document.Value.ToDomain();
    }

    /// <inheritdoc />
    public async Task WriteAsync(SavedProjectId collection, CookieJar jar, CancellationToken cancellationToken)
    {
        // Checked before the file is built, so a null jar never reaches the write.
        ArgumentNullException.ThrowIfNull(jar);

        await FileOf(collection).WriteAsync(CookieJarRecord.Of(jar), cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public Task RemoveAsync(SavedProjectId collection, CancellationToken cancellationToken)
    {
        // Runs the synchronous delete off the caller's thread; a token cancelled before the work
        // starts cancels the task without deleting.
        return Task.Run(
            () =>
            {
                // Built the same way as NameOf in FileOf, so the delete hits the same file that
                // ReadAsync and WriteAsync use.
                var path  = Path.Combine(_folder.Path, NameOf(collection));
                try
                {
                    // A missing file is not an error here, so removing a collection that never had
                    // a jar does nothing.
                    File.Delete(path);
                }
                catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
                {
                    // Only IO and access failures are swallowed; the file stays, and a later read
                    // still returns its cookies.
                    CookieJarFilesLog.Undeleted(_log, path, exception);
                }
            },
            cancellationToken);
    }

    private DesktopJsonFile<CookieJarRecord> FileOf(SavedProjectId collection)
        => new(_folder, NameOf(collection), StoredJsonContext.Default.CookieJarRecord, CookieJarRecord.None, _clock, _log);

    private static string NameOf(SavedProjectId collection)
        => Path.Combine(FolderName, Identifier.ToCanonicalString(collection) + ".json");
}

/// <summary>One collection's cookie jar, as it is written to a jar file.</summary>
/// <remarks>
/// A missing member has a default, so a document without cookies reads with none rather than failing.
/// </remarks>
internal sealed record CookieJarRecord
{
    /// <summary>The record every missing member falls back to.</summary>
    public static readonly CookieJarRecord None = new();

    /// <summary>
    /// Whether responses' <c>Set-Cookie</c> headers are remembered and attached to this collection's
    /// requests; a jar without the member is enabled.
    /// </summary>
    public bool Enabled { get; init; } = true;

    /// <summary>The remembered cookies; a document without them reads with none.</summary>
    public IReadOnlyList<CookieRecord> Cookies { get; init; } = [];

    /// <summary>Reads a jar from its domain value.</summary>
    public static CookieJarRecord Of(CookieJar jar)
    {
        return new CookieJarRecord
        {
            Enabled = jar.Enabled,
            Cookies = [.. jar.Cookies.Select(CookieRecord.Of)],
        };
    }

    /// <summary>What this record reads as.</summary>
    public CookieJar ToDomain()
    {
        return new CookieJar
        {
            Enabled = Enabled,
            Cookies = [.. (Cookies ?? []).Where(cookie => cookie is not null).Select(cookie => cookie.ToDomain()).OfType<StoredCookie>()],
        };
    }
}
