/*
 * Keeps a single pooled SocketsHttpHandler for the latest combination of send settings and counts
 * how many leases hold it. Rent compares the requested combination with the current entry and
 * either reuses it or builds a replacement, retiring the old entry. Each Lease's Dispose calls
 * Release, and once a retired entry has no holders, its handler and certificate are disposed.
 * Every change to the current entry, holder counts and the retired flag happens under one lock.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using SylaZa.Application.Sending;
using SylaZa.Domain.Settings;

namespace SylaZa.Infrastructure.Http;

/// <summary>
/// One handler for the current combination of settings, the certificate included. When the
/// combination changes, the old handler is retired; it waits for its leases to return it, then goes.
/// </summary>
internal sealed class SendingHandlers : IDisposable
{
    private readonly Lock _gate = new();
    private Entry? _current;
    private bool _disposed;

    /// <summary>
    /// Rent takes ownership of the certificate passed in: it is disposed at once when the owner is
    /// disposed or the entry already matches, and otherwise it becomes the new entry's certificate.
    /// </summary>
    public Lease Rent(SendOptions options, X509Certificate2? certificate = null, ServerTrust? trust = null)
    {
        ArgumentNullException.ThrowIfNull(options);
        Combination combination = Combination.Of(options, certificate, trust);
        using (_gate.EnterScope())
        {
            if (_disposed)
            {
                certificate?.Dispose();
                throw new ObjectDisposedException(nameof(SendingHandlers));
            }
            // Matching uses record equality over every member of Combination, so the certificate
            // is compared by its SHA-256 thumbprint and the trust by its key text.
            if (_current is not null && _current.Key == combination)
            {
                // The current entry already holds a certificate with this thumbprint, so this
                // duplicate instance is dropped.
                certificate?.Dispose();
            }
            else
            {
                Entry? retired = _current;
                _current = new Entry(combination, HttpSender.Handler(options, certificate, trust), certificate);
                if (retired is not null)
                {
                    // A retired entry with leases still out survives until the last lease comes
                    // back; with none out, it is disposed here.
                    retired.Retired = true;
                    DisposeIfLetGo(retired);
                }
            }

            // Counted under the lock before the lease exists, so a concurrent replacement cannot
            // dispose this handler before the caller uses it.
            _current.Holders++;
            return new Lease(this, _current);
        }
    }

    public void Dispose()
    {
        using (_gate.EnterScope())
        {
            if (_disposed)
            {
                return;
            }

            // Marking the current entry retired lets outstanding leases finish; the last Release
            // then disposes it.
            _disposed = true;

            Entry? current = _current;
            if (current is not null)
            {
                current.Retired = true;
                DisposeIfLetGo(current);
            }
        }
    }

    private void Release(Entry entry)
    {
        using (_gate.EnterScope())
        {
            // Only the Lease, after its one-time guard, reaches this, so the count is never
            // decremented twice for one lease.
            entry.Holders--;
            DisposeIfLetGo(entry);
        }
    }

    /// <summary>
    /// Both flags must hold: retired entries still leased and current entries with no holders are
    /// both kept.
    /// </summary>
    private static void DisposeIfLetGo(Entry entry)
    {
        if (entry is { Retired: true, Holders: 0 })
        {
            entry.Handler.Dispose();
            entry.Certificate?.Dispose();
        }
    }

    /// <summary>
    /// The combination one handler serves; the certificate travels as its thumbprint and the trust
    /// as its key. Its text leaves the proxy password out.
    /// </summary>
    internal sealed record Combination(
        bool ValidateCertificates,
        ProxySettings Proxy,
        string ProxyPassword,
        bool FollowRedirects,
        int MaximumRedirects,
        string? ClientCertificate,
        string? Authorities)
    {
        public static Combination Of(SendOptions options, X509Certificate2? certificate, ServerTrust? trust) =>
            new(
                options.ValidateCertificates,
                options.Proxy,
                options.ProxyPassword,
                options.FollowRedirects,
                options.MaximumRedirects,
                certificate?.GetCertHashString(System.Security.Cryptography.HashAlgorithmName.SHA256),
                trust?.Key);

        public override string ToString() =>
            $"{nameof(Combination)} {{ {ValidateCertificates}, {Proxy}, {FollowRedirects}, {MaximumRedirects}, {ClientCertificate}, {Authorities is not null} }}";
    }

    internal sealed class Entry(Combination key, SocketsHttpHandler handler, X509Certificate2? certificate)
    {
        public Combination Key { get; } = key;

        public SocketsHttpHandler Handler { get; } = handler;

        /// <summary>Dies with the entry.</summary>
        public X509Certificate2? Certificate { get; } = certificate;

        public int Holders { get; set; }

        public bool Retired { get; set; }
    }

    /// <summary>Returns the handler exactly once, however often it is disposed.</summary>
    internal sealed class Lease(SendingHandlers owner, Entry entry) : IDisposable
    {
        private int released;

        public SocketsHttpHandler Handler => entry.Handler;

        public void Dispose()
        {
            // Exchange flips released from 0 to 1 only on the first call; every later Dispose sees
            // 1 and does nothing.
            if (Interlocked.Exchange(ref released, 1) == 0)
            {
                owner.Release(entry);
            }
        }
    }
}
