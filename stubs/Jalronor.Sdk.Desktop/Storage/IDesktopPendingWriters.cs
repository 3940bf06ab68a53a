// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Storage), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>The writes started to run behind their callers, so that they are finished before the app ends.</summary>
public interface IDesktopPendingWriters
{
    /// <summary>Tracks a write nobody awaits.</summary>
    void Track(Task write);

    /// <summary>Completes when every write tracked so far has ended.</summary>
    Task WhenWrittenAsync();
}
