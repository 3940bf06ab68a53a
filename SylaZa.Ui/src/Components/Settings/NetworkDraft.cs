using SylaZa.Domain.Settings;

namespace SylaZa.Ui.Components.Settings;

/// <summary>
/// What the panel holds while it's open: the fields as the user left
/// them, which may not validate yet.
///
/// Kept apart from <see cref="NetworkSettings" /> because only valid settings
/// can be entered, which would stop the user typing the one character that
/// makes the value valid.
/// </summary>
internal sealed record NetworkDraft
{
    /// <summary>
    /// Bytes per megabyte. The stored-body field is in megabytes, so 10 becomes 10,485,760 bytes,
    /// and 4096 becomes 4,294,967,296 bytes, which is past int range.
    /// </summary>
    private const long Megabyte = 1024L * 1024L;

    /// <summary>The fewest megabytes worth keeping.</summary>
    public static long FewestStoredMegabytes { get; } = 10;

    /// <summary>The most megabytes worth keeping.</summary>
    public static long MostStoredMegabytes { get; } = 4096;

    public bool ValidateCertificates { get; init; } = true;

    public ProxyMode Mode { get; init; }

    /// <summary>
    /// The address is only checked when Mode is Custom. It is trimmed when applied, so surrounding
    /// spaces don't count against it.
    /// </summary>
    public string Address { get; init; } = string.Empty;

    public string User { get; init; } = string.Empty;

    public string Password { get; init; } = string.Empty;

    public string Bypass { get; init; } = string.Empty;

    public bool FollowRedirects { get; init; } = true;

    /// <summary>
    /// Kept as text so partial or empty input survives editing. In Over, text outside 0 to 50 keeps
    /// the redirect limit already in force.
    /// </summary>
    public string Maximum { get; init; } = string.Empty;

    /// <summary>
    /// NumberStyles.None rejects signs, spaces and separators, so "1,024" or " 20" don't parse. In
    /// Over, text outside 10 to 4096 keeps the limit already in force.
    /// </summary>
    public string Stored { get; init; } = string.Empty;

    /// <summary>Whether the address names a URL the proxy helpers accept.</summary>
    public bool AddressIsValid => Mode != ProxyMode.Manual
        || ProxySettings.IsValidAddress(Address);

    /// <summary>Whether the redirect limit field holds a count from 0 to 50.</summary>
    public bool MaximumIsValid => ParsedMaximum is not null;

    /// <summary>Whether the stored-body limit field holds a megabyte count in range.</summary>
    public bool StoredIsValid => ParsedStored is not null;

    /// <summary>The stored-body limit in bytes, if the field holds a megabyte count in range.</summary>
    private long? ParsedStored =>
        long.TryParse(Stored, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out long megabytes)
        && megabytes >= FewestStoredMegabytes
        && megabytes <= MostStoredMegabytes
            ? megabytes * Megabyte
            : null;

    /// <summary>The limit on followed redirects, if the field holds a count from 0 to 50.</summary>
    private int? ParsedMaximum =>
        int.TryParse(Maximum, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out int redirects)
        && redirects >= 0
        && redirects <= 50
            ? redirects
            : null;

    /// <summary>Builds a draft from what the store holds.</summary>
    public static NetworkDraft Of(NetworkSettings settings) => new()
    {
        ValidateCertificates = settings.ValidateCertificates,
        Mode = settings.Proxy.Mode,
        Address = settings.Proxy.Address,
        User = settings.Proxy.User,
        Bypass = settings.Proxy.Bypass,
        FollowRedirects = settings.FollowRedirects,
        Maximum = settings.MaximumRedirects.ToString(System.Globalization.CultureInfo.InvariantCulture),
        Stored = (settings.MaximumStoredBodyBytes / Megabyte).ToString(System.Globalization.CultureInfo.InvariantCulture),
    };

    /// <summary>The settings this draft holds over one kept in force.</summary>
    public NetworkSettings Over(NetworkSettings inForce) => inForce with
    {
        ValidateCertificates = ValidateCertificates,
        Proxy = new ProxySettings
        {
            Mode = Mode,
            Address = Address.Trim(),
            User = User.Trim(),
            Bypass = Bypass.Trim(),
        },
        FollowRedirects = FollowRedirects,
        MaximumRedirects = ParsedMaximum ?? inForce.MaximumRedirects,
        MaximumStoredBodyBytes = ParsedStored ?? inForce.MaximumStoredBodyBytes,
    };
}
