namespace SylaZa.Ui.Components.Transfer;

/// <summary>
/// The keys a tree delta told the page about and the keys it shows, with whether the delta checks them.
/// </summary>
public sealed record TransferTreeChange(
    bool Checks,
    IReadOnlySet<string> Shown,
    IReadOnlySet<string> Told
)
{
    public bool IgnoreStatic { get; init; } = true;

    /// <summary>
    /// Adds every told key that is not shown and removes every shown key that was not told;
    /// keys the set already holds otherwise are unaffected.
    /// </summary>
    internal void ApplyTo(HashSet<string> keys)
    {
        // A told key that is already shown is left alone, so this only adds keys newly reported.
        foreach (var key in Told)
        {
            if (!Shown.Contains(key))
            {
                keys.Add(key);
            }
        }

        // Removal runs over shown keys only, so a key in the set that was never shown survives
        // even if not told.
        foreach (var key in Shown)
        {
            if (!Told.Contains(key))
            {
                keys.Remove(key);
            }
        }
    }
}
