using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Connections.Tls;

namespace SylaZa.Ui.Components.Settings;

/// <summary>
/// Query: the TLS refusals to show a form, given what its author has already edited —
/// a field that changed this session is the author's own, so its refusal is withheld.
/// </summary>
[NotCountedAsFeature]
internal sealed record ShownTlsRefusals(IReadOnlyList<TlsRefusal> Refused, IReadOnlySet<TlsField> Changed)
    : IQuery<IReadOnlyList<TlsRefusal>>;

/// <summary>
/// <see cref="ShownTlsRefusals"/>' handler — pure: the refusals of fields the author has
/// not yet touched, ready to show.
/// </summary>
internal sealed class ShownTlsRefusalsHandler : IQueryHandler<ShownTlsRefusals, IReadOnlyList<TlsRefusal>>
{
    /// <inheritdoc />
    public Task<IReadOnlyList<TlsRefusal>> HandleAsync(ShownTlsRefusals query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        // Refusals keep their incoming order, and duplicates of an untouched field all stay. An
        // empty Changed set shows everything, and a field in Changed hides every refusal for it.
        IReadOnlyList<TlsRefusal> shown = [.. query.Refused.Where(refusal => query.Changed.Contains(refusal.Field) is false)];

        // A fresh list is returned, so later edits to the query's list do not alter it.
        return Task.FromResult(shown);
    }
}
