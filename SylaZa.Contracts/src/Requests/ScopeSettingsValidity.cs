namespace SylaZa.Contracts.Requests;

/// <summary>
/// Which parts of a scope-settings write the host's own validation accepts. A false part fails the
/// whole call, and nothing is written. As in <see cref="SavedRequestValidity"/>, this project's
/// own rules are applied first; the host re-checks.
/// </summary>
public sealed record ScopeSettingsValidity
{
    /// <summary>
    /// Every part passes, so All is true.
    /// </summary>
    public static readonly ScopeSettingsValidity Valid = new()
    {
        Variables = true,
        Headers = true,
        Auth = true,
    };

    public required bool Variables { get; init; }

    public required bool Headers { get; init; }

    public required bool Auth { get; init; }

    /// <summary>
    /// True only when all three parts pass; any false part fails the whole write.
    /// </summary>
    public bool All => Variables && Headers && Auth;
}
