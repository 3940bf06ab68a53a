// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Layout), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>The arrangements windows were left in, one per scope (for example one per open project).</summary>
public interface IWindowArrangements
{
    /// <summary>The arrangement kept for the scope, else the declared default.</summary>
    Task<WindowArrangement> ReadAsync(string scope, CancellationToken cancellationToken);

    Task SaveAsync(string scope, WindowArrangement arrangement, CancellationToken cancellationToken);

    Task ForgetAsync(string scope, CancellationToken cancellationToken);
}
