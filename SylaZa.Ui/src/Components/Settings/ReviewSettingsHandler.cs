/*
 * Compares a settings query's network draft and certificate rows with their kept copies, then
 * returns a review of what changed plus the draft's validity flags, all computed synchronously.
 */
namespace SylaZa.Ui.Components.Settings;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Handlers;

/// <summary>The query the handler below answers; its fields are declared in ReviewSettings.cs.</summary>
internal sealed partial record ReviewSettings;

/// <summary>Reads settings into a review.</summary>
internal sealed class ReviewSettingsHandler : IQueryHandler<ReviewSettings, SettingsReview>
{
    /// <inheritdoc />
    public Task<SettingsReview> HandleAsync(ReviewSettings query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        NetworkDraft network = query.Network;
        bool toSave = query.Forgotten || query.Authorities != query.AuthoritiesKept
            || query.Certificates.Count != query.CertificatesKept.Count;
        // This loop runs only when both certificate lists have equal counts, so indexing
        // CertificatesKept by i stays in range. It stops at the first row with a password or a
        // differing certificate.
        for (int i = 0; !toSave && i < query.Certificates.Count; i++)
            toSave = query.Certificates[i].Password is not null
                || query.Certificates[i].Certificate != query.CertificatesKept[i];
        // The network counts as changed when Over with the kept network differs from it, or when a
        // password was typed.
        SettingsReview review = new()
        {
            NetworkChanged = network.Over(query.NetworkKept) != query.NetworkKept || network.Password.Length > 0,
            AddressValid = network.AddressIsValid,
            MaximumValid = network.MaximumIsValid,
            StoredValid = network.StoredIsValid,
            CertificatesChanged = toSave,
            Hosts = [.. query.Certificates.Select(row => row.Certificate.Host)],
        };
        // Nothing is awaited, so the cancellation token is never observed.
        return Task.FromResult(review);
    }
}
