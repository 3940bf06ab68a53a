// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Sessions), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>Where the editors' sessions are kept between runs.</summary>
public interface IEditorSessionStore<T>
{
    /// <summary>The sessions kept.</summary>
    Task<KeptEditorSessions<T>> ReadAsync(CancellationToken cancellationToken);

    /// <summary>Keeps what <paramref name="change"/> makes of the sessions kept, and answers it.</summary>
    Task<KeptEditorSessions<T>> UpdateAsync(Func<KeptEditorSessions<T>, KeptEditorSessions<T>> change, CancellationToken cancellationToken);
}
