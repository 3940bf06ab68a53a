using System.Runtime.CompilerServices;
using Jalronor.Sdk.Desktop.Files;
using SylaZa.Application.Sending;
using SylaZa.Contracts.Requests;
using SylaZa.Contracts.Transfer;
using SylaZa.Domain.Sending;

namespace SylaZa.Application.Transfer;

/// <summary>
/// The documents an imported document refers to. Local ones are read from under the imported
/// file's own folder; network ones are downloaded when allowed. All of them share one budget of
/// count and size, and every document that is not read is recorded with the reason.
/// </summary>
public sealed class ReferencedDocuments
{
    public const int MaximumDocuments = 200;
    public const int MaximumMegabytes = 50;
    /// <summary>
    /// 50 megabytes is 52,428,800 bytes.
    /// </summary>
    public const long MaximumBytes = MaximumMegabytes * 1024L * 1024L;

    private readonly IMachineFiles? _files;
    private readonly IRealPaths? _paths;
    private readonly string? _realFolder;
    private readonly DocumentDownload _download;
    private readonly string? _folder;
    private readonly AuthDraft _auth;
    private readonly bool _network;
    /// <summary>
    /// Keys of every location asked for, so each is answered once whether it was read or refused.
    /// </summary>
    private readonly HashSet<string> _seen = new(StringComparer.Ordinal);
    private readonly List<ReferencedDocument> _read = [];
    private readonly List<ReferencedDocumentRefusal> _refused = [];
    private readonly List<string> _waiting = [];
    /// <summary>
    /// Starts from the size of the imported document itself, which counts against the same budget.
    /// </summary>
    private long _bytes;

    private ReferencedDocuments(Uri location, string? folder, AuthDraft auth, bool network, long bytes,
        IMachineFiles? files, IRealPaths? paths, IHttpSender sender)
    {
        Location = location;
        _folder = folder;
        _auth = auth;
        _network = network;
        _bytes = bytes;
        _files = files;
        _paths = paths;
        // The folder is compared as its resolved real path, so a link inside it cannot lead
        // outside unnoticed; an unresolvable folder leaves no folder, and every file reference is
        // refused.
        _realFolder = folder is null ? null : paths?.Resolve(folder) is { } real ? Folder(real) : null;
        _download = new DocumentDownload(sender);
        // The publisher's own file is not one of its references.
        _seen.Add(KeyOf(location));
    }

    // The imported document's own address: the file the user imported, or the address it
    // came from.
    public Uri Location { get; }

    public IReadOnlyList<ReferencedDocument> Read => _read;

    public IReadOnlyList<ReferencedDocumentRefusal> Refused => _refused;

    public IReadOnlyList<string> Waiting => _waiting;

    /// <summary>A document the user published as a file, whose references read the file's folder.</summary>
    internal static ReferencedDocuments OfAFile(string path, long bytes, bool network,
        IMachineFiles files, IRealPaths paths, IHttpSender sender)
    {
        string file = Path.GetFullPath(path);
        string folder = Folder(Path.GetDirectoryName(file) ?? file);
        return new ReferencedDocuments(new Uri(file), folder, AuthDraft.None, network, bytes, files, paths, sender);
    }

    /// <summary>A document published on this address, whose references read under it, signed the way it was sent.</summary>
    internal static ReferencedDocuments OfAnAddress(RequestAddress address, AuthDraft auth, long bytes,
        IHttpSender sender)
        => new(address.Value, null, auth, true, bytes, null, null, sender);

    /// <summary>
    /// The document at an address, or null when it is refused, was asked for before, or waits
    /// for the network. Every refusal is recorded; the same address is never asked for twice.
    /// </summary>
    public async Task<byte[]?> ReadAsync(Uri address, string? written, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(address);
        if (!address.IsAbsoluteUri)
        {
            // A relative address has no scheme to decide how to read it, and it is reported as
            // written.
            return Refuse(address.OriginalString, ReferencedDocumentRefusalReason.NotAllowed);
        }
        string key = KeyOf(address);
        if (!_seen.Add(key))
        {
            // Answered before, including as a failure.
            return null;
        }
        return address.Scheme switch
        {
            "file" => await FileAsync(address, written, cancellationToken).ConfigureAwait(false),
            "http" or "https" => await DownloadAsync(address, cancellationToken).ConfigureAwait(false),
            _ => Refuse(key, ReferencedDocumentRefusalReason.NotAllowed)
        };
    }

    /// <summary>A document that was read but turned out unusable: it is reported as refused instead.</summary>
    public void Reject(Uri address, ReferencedDocumentRefusalReason reason)
    {
        ArgumentNullException.ThrowIfNull(address);
        string shown = Shown(address);
        // Its bytes stay counted in the budget; only the entry moves from read to refused.
        _read.RemoveAll(document => document.Address == shown);
        Refuse(shown, reason);
    }

    /// <summary>
    /// Records a pointer into a document that names nothing there, reported as the address with the
    /// pointer as fragment.
    /// </summary>
    public void Missing(Uri address, string pointer)
    {
        ArgumentNullException.ThrowIfNull(address);
        ArgumentNullException.ThrowIfNull(pointer);
        Refuse(Shown(address) + "#" + pointer, ReferencedDocumentRefusalReason.NotInTheDocument);
    }

    internal ImportedCollection Reported(ImportedCollection collection)
        => collection with { FetchedDocuments = [.. _read], RefusedDocuments = [.. _refused], NetworkReferences = [.. _waiting] };

    private async Task<byte[]?> FileAsync(Uri address, string? written, CancellationToken cancellationToken)
    {
        string shown = Shown(address);
        if (_files is null || _paths is null || _realFolder is null)
        {
            // No folder to read against.
            return Refuse(shown, ReferencedDocumentRefusalReason.NotAllowed);
        }
        string full = Path.GetFullPath(address.LocalPath);
        // A host, or a path outside the working folder.
        if (!(string.IsNullOrEmpty(address.Host) && _paths.Resolve(full)?.StartsWith(_realFolder, StringComparison.Ordinal) is true))
        {
            // The address the document asked for it by, not the path it was reached under.
            return Refuse(written ?? shown, ReferencedDocumentRefusalReason.OutsideTheFolder);
        }
        // The limits are checked only once the address is known to be allowed, so a file outside
        // the folder is reported as outside rather than over budget.
        if (Exhausted(shown))
        {
            return null;
        }
        MachineFileReading<MachineFileStream> reading = await _files.OpenReadAsync(full, cancellationToken).ConfigureAwait(false);
        MachineFileStream? stream = reading.Content;
        if (stream is null)
        {
            return Refuse(shown, reading.Refusal == MachineFileRefusal.NotAFile
                ? ReferencedDocumentRefusalReason.NotAFile : ReferencedDocumentRefusalReason.NotFound);
        }
        await using ConfiguredAsyncDisposable disposable = stream.ConfigureAwait(false);
        // What is left of the shared budget, e.g. 50 MB minus 45 MB already read leaves 5 MB for
        // this file.
        long left = MaximumBytes - _bytes;
        if (stream.Length > left)
        {
            return TooLarge(shown);
        }
        using MemoryStream kept = new();
        byte[] buffer = new byte[81920];
        int read;
        while ((read = await stream.Content.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
        {
            // The size the file reports is not the size it had while it was being read.
            if (kept.Length + read > left)
            {
                return TooLarge(shown);
            }
            kept.Write(buffer, 0, read);
        }
        return Kept(shown, kept.ToArray());
    }

    private async Task<byte[]?> DownloadAsync(Uri address, CancellationToken cancellationToken)
    {
        string shown = Shown(address);
        if (!_network)
        {
            // Not fetched without being allowed; the address is kept for the client to offer.
            if (!_waiting.Contains(shown, StringComparer.Ordinal))
            {
                _waiting.Add(shown);
            }
            return null;
        }
        if (Exhausted(shown))
        {
            return null;
        }
        // The fragment is dropped because it is never sent; the parsed address is what the request
        // goes to.
        if (!RequestAddress.TryParse(new UriBuilder(address) { Fragment = string.Empty }.Uri.AbsoluteUri, out RequestAddress? target, out _))
        {
            // Not an address the request could be sent to.
            return Refuse(shown, ReferencedDocumentRefusalReason.NotAllowed);
        }
        // The credential of the file's own host, on that host only; another host is reached
        // anonymously, not with the same authority.
        OutgoingRequest request = (Uri.Compare(Location, address, UriComponents.SchemeAndServer,
            UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0
            ? DocumentDownload.Request(target, _auth)
            : null) ?? DocumentDownload.Request(target, AuthDraft.None);
        DownloadedDocument? downloaded = await _download.GetAsync(
            request, MaximumBytes - _bytes, MaximumMegabytes, cancellationToken).ConfigureAwait(false);
        if (downloaded is not null)
        {
            if (downloaded.Content is { } content)
            {
                return Kept(shown, content);
            }
            return downloaded.Refusal switch
            {
                { Reason: ImportSourceRefusalReason.Status } refusal => Refuse(new ReferencedDocumentRefusal
                {
                    Address = shown, Reason = ReferencedDocumentRefusalReason.Status,
                    StatusCode = refusal.StatusCode, ReasonPhrase = refusal.ReasonPhrase
                }),
                { Reason: ImportSourceRefusalReason.TooLarge } => TooLarge(shown),
                _ => Refuse(new ReferencedDocumentRefusal
                {
                    Address = shown, Reason = ReferencedDocumentRefusalReason.Failed,
                    Failure = downloaded.Refusal?.Failure
                })
            };
        }
        // Reached when the download gave nothing back at all.
        return Refuse(new ReferencedDocumentRefusal
        {
            Address = shown, Reason = ReferencedDocumentRefusalReason.Failed,
            Failure = downloaded?.Refusal?.Failure
        });
    }

    private bool Exhausted(string shown)
    {
        // The count limit is checked before the size limit, so a full list is reported as too many
        // documents.
        if (_read.Count >= MaximumDocuments)
        {
            Refuse(new ReferencedDocumentRefusal { Address = shown, Reason = ReferencedDocumentRefusalReason.TooMany, Limit = MaximumDocuments });
            return true;
        }
        if (_bytes >= MaximumBytes)
        {
            TooLarge(shown);
            return true;
        }
        return false;
    }

    private byte[] Kept(string shown, byte[] content)
    {
        _bytes += content.Length;
        _read.Add(new ReferencedDocument { Address = shown, Bytes = content.Length });
        return content;
    }

    private byte[]? TooLarge(string shown)
        => Refuse(new ReferencedDocumentRefusal { Address = shown, Reason = ReferencedDocumentRefusalReason.TooLarge, Limit = MaximumMegabytes });

    private byte[]? Refuse(string shown, ReferencedDocumentRefusalReason reason)
        => Refuse(new ReferencedDocumentRefusal { Address = shown, Reason = reason });

    private byte[]? Refuse(ReferencedDocumentRefusal refusal)
    {
        // Only the first refusal of an address is kept, so a later, different reason for it is
        // dropped.
        if (!_refused.Any(listed => listed.Address == refusal.Address))
        {
            _refused.Add(refusal);
        }
        return null;
    }

    // The address a document is reported under: under the working folder, its path relative
    // to that folder; otherwise its own address without credentials or fragment.
    private string Shown(Uri address)
    {
        if (address.IsFile && _folder is not null)
        {
            string path = Path.GetFullPath(address.LocalPath);
            if (!path.StartsWith(_folder, StringComparison.Ordinal))
            {
                // Outside the working folder: the full path.
                return path;
            }
            // A file at the folder's "sub\\a.json" is shown as "sub/a.json" on every platform.
            return path[_folder.Length..].Replace(Path.DirectorySeparatorChar, '/');
        }
        // Credentials in the address are not repeated in what the client is shown.
        UriBuilder stripped = new(address) { UserName = string.Empty, Password = string.Empty, Fragment = string.Empty };
        return stripped.Uri.AbsoluteUri;
    }

    // Ends with the separator, so a folder is not mistaken for another one it begins like.
    private static string Folder(string path)
        => Path.TrimEndingDirectorySeparator(Path.GetFullPath(path)) + Path.DirectorySeparatorChar;

    // A location counts once however it is spelled: scheme and host are case-insensitive
    // (RFC 3986 6.2.2.1), and ones differing in the fragment name the same document.
    private static string KeyOf(Uri address)
        => address.IsFile
            ? Path.GetFullPath(address.LocalPath)
            : new UriBuilder(address) { Fragment = string.Empty }.Uri.AbsoluteUri;
}
