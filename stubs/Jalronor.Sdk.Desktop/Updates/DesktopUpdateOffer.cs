// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Updates), not to be had: written from its callers.
using System.Reflection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>The app's one look for a newer version, begun once the app is built; every window's
/// <see cref="UpdateCheck"/> shows what it found.</summary>
public sealed class DesktopUpdateOffer(IDesktopUpdateSource source, ILogger<DesktopUpdateOffer>? log = null)
{
    private readonly object _gate = new();
    private Task? _looking;

    /// <summary>Raised when <see cref="Offer"/> changes.</summary>
    public event Action? Changed;

    /// <summary>The version the app runs: its entry assembly's informational version, without build metadata.</summary>
    public string CurrentVersion { get; } = VersionOf(Assembly.GetEntryAssembly());

    /// <summary>The newer version found; null while none is.</summary>
    public UpdateOffer? Offer { get; private set; }

    /// <summary>Begins the look; later calls find it begun.</summary>
    public void Start()
    {
        lock (_gate)
        {
            _looking ??= LookAsync();
        }
    }

    /// <summary>Downloads the offer, reporting its progress on <see cref="Offer"/>.</summary>
    public async Task DownloadAsync(CancellationToken cancellationToken)
    {
        if (Offer is not { Downloading: false } offer)
        {
            return;
        }
        Take(offer with { Downloading = true, Progress = 0 });
        try
        {
            await source.DownloadAsync(offer, new Progress<int>(done => Take(Offer! with { Progress = done })), cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            Take(Offer! with { Downloading = false });
        }
    }

    /// <summary>Replaces the running program with the offer; false when there is none or it failed.</summary>
    public Task<bool> ApplyAsync(CancellationToken cancellationToken) =>
        Offer is { } offer ? source.ApplyAsync(offer, cancellationToken) : Task.FromResult(false);

    private async Task LookAsync()
    {
        try
        {
            if (await source.NewerThanAsync(CurrentVersion, CancellationToken.None).ConfigureAwait(false) is { } offer)
            {
                Take(offer);
            }
        }
        catch (Exception exception) when (exception is HttpRequestException or IOException or TaskCanceledException)
        {
            (log ?? (ILogger)NullLogger.Instance).LogWarning(exception, "The look for a newer version failed.");
        }
    }

    private void Take(UpdateOffer offer)
    {
        Offer = offer;
        Changed?.Invoke();
    }

    private static string VersionOf(Assembly? assembly)
    {
        string? version = assembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            ?? assembly?.GetName().Version?.ToString();
        return string.IsNullOrEmpty(version) ? "0.0.0" : version.Split('+')[0];
    }
}
