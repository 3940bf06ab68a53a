namespace SylaZa.Contracts.Entitlements;

// A premium-capable capability, named.
// Membership only ever appends; no renumbering, no removal.
public enum RenromexFeature
{
    /// <summary>
    /// The only member, and zero, so default(RenromexFeature) names Workbench.
    /// </summary>
    Workbench = 0,
}
