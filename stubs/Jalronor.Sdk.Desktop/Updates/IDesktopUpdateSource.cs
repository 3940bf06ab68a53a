// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Updates), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>Where newer versions come from, and what installs them.</summary>
public interface IDesktopUpdateSource
{
    /// <summary>A version newer than <paramref name="current"/>, or null when there is none.</summary>
    Task<UpdateOffer?> NewerThanAsync(string current, CancellationToken cancellationToken);

    /// <summary>Downloads the offer; progress is reported through <paramref name="progress"/>.</summary>
    Task DownloadAsync(UpdateOffer offer, IProgress<int> progress, CancellationToken cancellationToken);

    /// <summary>Replaces the running program with the downloaded offer; false when it could not.</summary>
    Task<bool> ApplyAsync(UpdateOffer offer, CancellationToken cancellationToken);
}
