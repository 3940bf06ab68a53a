// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Lifetime), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>Work the host runs, and awaits, when the app starts and before its first window shows.</summary>
public interface IDesktopStartupWork
{
    Task RunAsync(CancellationToken cancellationToken);
}
