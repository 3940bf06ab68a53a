using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SylaZa.Application.Requests;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Storage;
using CollectionContent = SylaZa.Domain.Requests.CollectionContent;
using CollectionContents = SylaZa.Application.Requests.ICollectionContentRepository;

namespace SylaZa.Application.Sending;

/// <summary>Readings of collection records and their secrets, each taken once until written or forgotten.</summary>
/// <remarks>
/// A read that has begun is shared by every later reader of the same record or key. A read that
/// ended badly is dropped, so the next reader begins it again. A save, removal, write or delete
/// drops the cached reading of what it touches, so the next read is the written one.
/// </remarks>
internal sealed class SendReadings
{
    private readonly OnceReadContents _contents;
    private readonly OnceReadSecrets _store;

    public SendReadings(CollectionContents contents, ISecretStore store, SavedProjectSecrets secrets)
    {
        ArgumentNullException.ThrowIfNull(contents);
        ArgumentNullException.ThrowIfNull(store);
        ArgumentNullException.ThrowIfNull(secrets);
        _contents = new OnceReadContents(contents);
        _store = new OnceReadSecrets(store);
        // Built over the once-read store, so credentials read through Secrets and through Store
        // share one reading per key.
        Secrets = new SavedProjectSecrets(_store, secrets.KeyPrefix);
    }

    /// <summary>Collection records, each read once per record.</summary>
    public CollectionContents Contents => _contents;

    /// <summary>Credentials, each read once per key, shared with <see cref="Secrets"/>.</summary>
    public ISecretStore Store => _store;

    /// <summary>The project's credentials, over the once-read <see cref="Store"/>.</summary>
    /// <remarks>
    /// Its prefix is carried over from the secrets it was built from.
    /// </remarks>
    public SavedProjectSecrets Secrets { get; }

    /// <summary>Discards every reading, so the next read of any record or key is taken afresh.</summary>
    public void Forget()
    {
        _contents.Forget();
        _store.Forget();
    }

    /// <summary>One read per collection record, dropped when that record is saved or removed.</summary>
    private sealed class OnceReadContents : CollectionContents
    {
        private CollectionContents inner;
        private readonly ConcurrentDictionary<SavedProjectId, Lazy<Task<StoredContent>>> _read = new();

        public OnceReadContents(CollectionContents inner) => this.inner = inner;

        public Task<StoredContent> ReadAsync(SavedProjectId collection, CancellationToken cancellationToken)
        {
            // Lazy lets only one factory start the read, even when racing GetOrAdd calls build
            // more than one wrapper. The read runs without the caller's token, so one reader
            // cancelling never cancels the reading others share.
            var begun = _read.GetOrAdd(collection, id => new Lazy<Task<StoredContent>>(
                () => inner.ReadAsync(id, CancellationToken.None)));
            var read = begun.Value;

            // A read ended badly is what the next reader begins again.
            if (read.IsFaulted || read.IsCanceled) _read.TryRemove(new KeyValuePair<SavedProjectId, Lazy<Task<StoredContent>>>(collection, begun));
            // Each reader stops waiting on its own token, while the shared read goes on.
            return read.WaitAsync(cancellationToken);
        }

        public async Task SaveAsync(CollectionContent content, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(content);
            // Drops the cached reading before writing, so a later read goes to the inner
            // repository rather than returning the copy read before.
            _read.TryRemove(content.Id, out _);
            await inner.SaveAsync(content, cancellationToken).ConfigureAwait(false);
        }

        public async Task RemoveAsync(SavedProjectId collection, CancellationToken cancellationToken)
        {
            _read.TryRemove(collection, out _);
            await inner.RemoveAsync(collection, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Readers already waiting keep their reading; only later reads start afresh.
        /// </summary>
        public void Forget() => _read.Clear();
    }

    /// <summary>One credential read per key, and a write in place of it.</summary>
    private sealed class OnceReadSecrets : ISecretStore
    {
        private ISecretStore inner;
        /// <summary>
        /// Keys are matched ordinally, so keys differing only in case are read and cached apart.
        /// </summary>
        private readonly ConcurrentDictionary<string, Lazy<Task<string>>> _read = new(StringComparer.Ordinal);

        public OnceReadSecrets(ISecretStore inner) => this.inner = inner;

        public Task<string> ReadAsync(string key, CancellationToken cancellationToken)
        {
            var begun = _read.GetOrAdd(key, name => new Lazy<Task<string>>(
                () => inner.ReadAsync(name, CancellationToken.None)));
            var read = begun.Value;

            // Removes the entry only if it still holds this failed reading, so a newer reading
            // begun by another caller stays. The reader that finds the failure still receives it;
            // the one after begins again.
            if (read.IsFaulted || read.IsCanceled) _read.TryRemove(new KeyValuePair<string, Lazy<Task<string>>>(key, begun));
            return read.WaitAsync(cancellationToken);
        }

        public async Task WriteAsync(string key, string secret, CancellationToken cancellationToken)
        {
            _read.TryRemove(key, out _);
            await inner.WriteAsync(key, secret, cancellationToken).ConfigureAwait(false);
        }

        public async Task DeleteAsync(string key, CancellationToken cancellationToken)
        {
            _read.TryRemove(key, out _);
            await inner.DeleteAsync(key, cancellationToken).ConfigureAwait(false);
        }

        public void Forget() => _read.Clear();
    }
}
