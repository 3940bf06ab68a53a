using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Ui.Components.Settings;

/// <summary>What a draft changes, and whether it says something wrong about it.</summary>
internal sealed record SettingsReview
{
    /// <summary>A review of nothing that was drafted.</summary>
    public static SettingsReview Unchanged { get; } = new()
    {
        AddressValid = true,
        MaximumValid = true,
        StoredValid = true,
    };

    /// <summary>Whether the network draft differs from what's held.</summary>
    public bool NetworkChanged { get; init; }

    /// <summary>Whether the proxy address is one the helpers accept.</summary>
    public required bool AddressValid { get; init; }

    /// <summary>Whether the redirect limit is in range.</summary>
    public required bool MaximumValid { get; init; }

    /// <summary>Whether the stored-body limit is a megabyte count in range.</summary>
    public required bool StoredValid { get; init; }

    /// <summary>Whether the checked certificates differ from what's held.</summary>
    public bool CertificatesChanged { get; init; }

    /// <summary>The hosts whose client certificate the review finds changed.</summary>
    public IReadOnlyList<string> Hosts { get; init; } = [];
}
