using SylaZa.Domain.Layout;

namespace SylaZa.Application.Layout;

/// <summary>
/// The window's layout — read whole, written back when what it describes changes.
/// </summary>
public interface IWindowLayoutRepository
{
    /// <summary>Reads the layout.</summary>
    Task<WindowLayout> ReadAsync(CancellationToken cancellationToken);

    /// <summary>Stores it.</summary>
    Task SaveAsync(WindowLayout layout, CancellationToken cancellationToken);
}
