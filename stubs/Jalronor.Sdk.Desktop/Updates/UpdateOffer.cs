// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Updates), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>A newer version on offer, and how far its download has come.</summary>
public sealed record UpdateOffer
{
    public required string Version { get; init; }

    public required DesktopUpdateMode Mode { get; init; }

    /// <summary>Whether it is being downloaded now.</summary>
    public bool Downloading { get; init; }

    /// <summary>How much of it is downloaded, in percent.</summary>
    public int Progress { get; init; }
}
