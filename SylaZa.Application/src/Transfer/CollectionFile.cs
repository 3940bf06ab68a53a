using SylaZa.Contracts.Requests;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Transfer;

/// <summary>
/// One in-memory collection export: the app's own file.
/// </summary>
public sealed record CollectionFile
{
    /// <summary>Settings default to the empty default, items to the empty list.</summary>
    public CollectionFile()
    {
    }

    /// <summary>The identifier of the exported collection.</summary>
    public required Guid Id { get; init; }

    /// <summary>The collection name.</summary>
    public required string Name { get; init; }

    /// <summary>The colour tag, or <c>null</c> when there is none.</summary>
    public IdentityColor? Color { get; init; }

    /// <summary>The collection-level settings; <see cref="ScopeSettingsDraft.None"/> when there are none.</summary>
    public ScopeSettingsDraft Settings { get; init; } = ScopeSettingsDraft.None;

    /// <summary>The collection content in tree order (an empty list for an empty collection).</summary>
    public IReadOnlyList<CollectionFileItem> Items { get; init; } = [];

    /// <summary>The environment chosen at export, or <c>null</c> for none.</summary>
    public string? EnvironmentInUse { get; init; }

    /// <summary>Whether secrets are carried in the file.</summary>
    public bool SecretsIncluded { get; init; }
}

/// <summary>One item of an in-memory collection export.</summary>
public abstract record CollectionFileItem;

/// <summary>One folder of the in-memory export, with its children, its identifier, and its own settings.</summary>
public sealed record CollectionFileFolder : CollectionFileItem
{
    /// <summary>Settings default to the empty default, items to the empty list.</summary>
    public CollectionFileFolder()
    {
    }

    /// <summary>The folder identifier.</summary>
    public required Guid Id { get; init; }

    /// <summary>The folder name.</summary>
    public required string Name { get; init; }

    /// <summary>The folder's settings; <see cref="ScopeSettingsDraft.None"/> when there are none.</summary>
    public ScopeSettingsDraft Settings { get; init; } = ScopeSettingsDraft.None;

    /// <summary>The folder contents in tree order, exactly as <see cref="CollectionFile.Items"/> is; empty for an empty folder.</summary>
    public IReadOnlyList<CollectionFileItem> Items { get; init; } = [];
}

/// <summary>
/// Raw file content to import. The owner disposes the content; readers only read.
/// </summary>
/// <remarks>
/// The parsed JSON document is shared and built once on first access, under a lock, so the
/// content is parsed at most once whichever reader asks first.
/// </remarks>
public sealed class CollectionFileContent : IDisposable
{
    // UTF-8 byte order mark, cached so checking a body does not allocate a per-call array.
    private static readonly byte[] Utf8BomBytes = [0xEF, 0xBB, 0xBF];

    // A user's file can carry comments and trailing commas, so parsing tolerates them.
    private static readonly System.Text.Json.JsonDocumentOptions Lenient = new()
    {
        CommentHandling = System.Text.Json.JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };

    /// <summary>
    /// One lock guards the parse-once flag, the cached document and disposal, so Json and Dispose
    /// never interleave.
    /// </summary>
    private readonly Lock _gate = new();
    private System.Text.Json.JsonDocument? _json;
    /// <summary>
    /// A separate flag is needed because a null _json also means "parsed, but empty or not JSON";
    /// without it that result would be re-parsed on every read.
    /// </summary>
    private bool _parsed;
    private bool _disposed;

    /// <summary>Creates the content.</summary>
    public CollectionFileContent(ReadOnlyMemory<byte> bytes)
    {
        Bytes = bytes;
    }

    /// <summary>The raw bytes as read.</summary>
    public ReadOnlyMemory<byte> Bytes { get; }

    /// <summary>The text the imports decode: the raw bytes past a UTF-8 byte order mark. Sliced, never copied.</summary>
    public ReadOnlyMemory<byte> Text
    {
        // A body of "EF BB BF 7B" yields a view starting at the "{"; content without the mark is
        // returned unchanged.
        get => Bytes.Span.StartsWith(Utf8BomBytes) ? Bytes[Utf8BomBytes.Length..] : Bytes;
    }

    /// <summary>The text parsed once for every reader; <see langword="null"/> when the text is empty or not JSON.</summary>
    public System.Text.Json.JsonDocument? Json
    {
        get
        {
            using var held = _gate.EnterScope();
            // Checked under the lock, so a reader racing Dispose either gets the document before
            // release or throws, never a released one.
            ObjectDisposedException.ThrowIf(_disposed, this);
            if (!_parsed)
            {
                // Set before parsing, so the result is cached even when parsing yields null.
                _parsed = true;
                _json = Parsed(Text);
            }

            return _json;
        }
    }

    /// <summary>Releases the cached document.</summary>
    public void Dispose()
    {
        using var held = _gate.EnterScope();
        _disposed = true;
        // The document is disposed here, so readers must not use it after the content is disposed.
        // The raw bytes are not released.
        _json?.Dispose();
        _json = null;
    }

    private static System.Text.Json.JsonDocument? Parsed(ReadOnlyMemory<byte> text)
    {
        if (text.IsEmpty)
        {
            return null;
        }

        try
        {
            // Lenient parsing accepts comments and trailing commas; any other malformed input
            // raises JsonException and yields null instead of an error.
            return System.Text.Json.JsonDocument.Parse(text, Lenient);
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }
    }
}
