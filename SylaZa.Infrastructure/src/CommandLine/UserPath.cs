namespace SylaZa.Infrastructure.CommandLine;

/// <summary>The user's PATH value with the kind that decides how Windows resolves it.</summary>
internal sealed record UserPath
{
    #region Properties (2)

    /// <summary>The value as stored, references left unexpanded when the kind calls for it.</summary>
    public required string Value { get; init; }

    /// <summary>
    /// Whether the value holds environment-variable references left unexpanded, so writing
    /// it back preserves them rather than flattening them into one user's paths.
    /// </summary>
    public required bool Expandable { get; init; }
    #endregion Properties
}
