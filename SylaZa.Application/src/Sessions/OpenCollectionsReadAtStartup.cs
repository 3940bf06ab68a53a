using Jalronor.Sdk.Desktop.Lifetime;

namespace SylaZa.Application.Sessions;

/// <summary>
/// Startup work for the desktop host: reads the collections `OpenCollections`
/// knows about as part of the host's startup work.
/// </summary>
internal sealed class OpenCollectionsReadAtStartup(OpenCollections open) : IDesktopStartupWork
{
    /// <summary>
    /// The host awaits this before the window appears, so cancellation or a fault here surfaces as
    /// a startup failure rather than a half-loaded session.
    /// </summary>
    public Task RunAsync(CancellationToken cancellationToken) => open.ReadAsync(cancellationToken);
}
