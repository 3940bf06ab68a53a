// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Sessions), not to be had: written from its callers.
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>The session kept under <paramref name="Scope"/>; a fresh one when none is.</summary>
public sealed record GetEditorSession<T>(string Scope) : IQuery<T>;

internal sealed class GetEditorSessionHandler<T>(IEditorSessionStore<T> store, EditorSessionFresh<T> fresh) : IQueryHandler<GetEditorSession<T>, T>
{
    public async Task<T> HandleAsync(GetEditorSession<T> query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        var kept = await store.ReadAsync(cancellationToken).ConfigureAwait(false);
        return kept.Sessions.TryGetValue(query.Scope, out var session) ? session : fresh.Session;
    }
}

/// <summary>The session an editor with none kept starts from.</summary>
internal sealed record EditorSessionFresh<T>(T Session);
