// Stand-in for the maker's SDK (Jalronor.Sdk.Desktop.Confirmations), not to be had: written from its callers.
namespace Jalronor.Sdk.Desktop.Confirmations;

/// <summary>Declares the confirmations an app asks, with the localization keys that describe them.</summary>
public sealed class DesktopConfirmationsBuilder
{
    private readonly List<DesktopConfirmationEntry> _entries = [];

    internal IReadOnlyList<DesktopConfirmationEntry> Entries => _entries;

    /// <summary>Declares a skippable confirmation; <typeparamref name="TOwner"/> is the type whose resources hold the keys.</summary>
    public DesktopConfirmationsBuilder Skippable<TOwner>(DesktopConfirmation confirmation, string title, string? detail, string? hint)
    {
        ArgumentNullException.ThrowIfNull(confirmation);
        ArgumentException.ThrowIfNullOrWhiteSpace(title);
        _entries.Add(new DesktopConfirmationEntry(confirmation, typeof(TOwner), title, detail, hint));
        return this;
    }
}

/// <summary>One declared confirmation and the keys of its words.</summary>
internal sealed record DesktopConfirmationEntry(DesktopConfirmation Confirmation, Type Owner, string Title, string? Detail, string? Hint);
