// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Updates), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>What a window shows of the look for a newer version: the offer, until the person dismisses it.</summary>
public sealed class UpdateCheck : IDisposable
{
    private readonly DesktopUpdateOffer _offer;
    private bool _dismissed;

    public UpdateCheck(DesktopUpdateOffer offer)
    {
        _offer = offer ?? throw new ArgumentNullException(nameof(offer));
        _offer.Changed += OnChanged;
    }

    /// <summary>Raised when <see cref="Offer"/> changes.</summary>
    public event Action? Changed;

    /// <summary>The version the app runs.</summary>
    public string CurrentVersion => _offer.CurrentVersion;

    /// <summary>The newer version on offer; null when there is none or it was dismissed.</summary>
    public UpdateOffer? Offer => _dismissed ? null : _offer.Offer;

    /// <summary>Begins the look for a newer version, unless it has begun.</summary>
    public void Start() => _offer.Start();

    public Task DownloadAsync(CancellationToken cancellationToken) => _offer.DownloadAsync(cancellationToken);

    /// <summary>Replaces the running program with the offer; false when it could not.</summary>
    public Task<bool> ApplyAsync(CancellationToken cancellationToken) => _offer.ApplyAsync(cancellationToken);

    /// <summary>Hides the offer for the rest of the run.</summary>
    public void Dismiss()
    {
        _dismissed = true;
        Changed?.Invoke();
    }

    public void Dispose() => _offer.Changed -= OnChanged;

    private void OnChanged() => Changed?.Invoke();
}
