// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Confirmations), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Confirmations;

/// <summary>A question the app asks before a step, known by its key, that the person may choose not to be asked again.</summary>
public sealed record DesktopConfirmation
{
    /// <summary>The key the confirmation is kept under, the same on every run.</summary>
    public required string Key { get; init; }

    public DesktopConfirmationSkipping Skipping { get; init; }
}

/// <summary>Whether the person may choose not to be asked again.</summary>
public enum DesktopConfirmationSkipping
{
    /// <summary>The alert offers "don't ask again"; the choice is kept on this machine.</summary>
    Allowed,
}
