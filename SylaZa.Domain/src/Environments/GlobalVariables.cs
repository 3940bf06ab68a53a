using Jalronor.Sdk.Domain;

namespace SylaZa.Domain.Environments;

/// <summary>
/// The global variables of `~/.config/renromex/global-variables.json` shared by every collection and
/// environment product state holds.
/// </summary>
/// <remarks>
/// The one set, named like the carrier's holder, that every environment checked via
/// <see cref="ApiEnvironment.RefusalBeside"/> is joined to, so the check of the set is this type's
/// one body. Two sets are equal when they hold equal variables in the same order.
/// </remarks>
public sealed record GlobalVariables
{
    /// <summary>
    /// The secret key value-storage files keep the global variables under — the carrier's own.
    /// </summary>
    public const string SecretKey = "globals";

    /// <summary>
    /// The globals every user starts with: none.
    /// </summary>
    public static GlobalVariables None { get; } = new();

    /// <summary>The set as read, in the order the file carried it; empty otherwise.</summary>
    public IReadOnlyList<Variable> Variables { get; init; } = Array.Empty<Variable>();

    /// <summary>True when at least one global is a secret — such a set belongs in sealed storage.</summary>
    public bool HasSecrets => Variables.Any(variable => variable.Secret);

    /// <summary>
    /// What was refused for this set — the name grammar and global uniqueness, by the variable's own
    /// refusal reason and <see cref="EnvironmentErrors"/>' ones, so every sentence about a variable
    /// name is one. <c>null</c> when the set holds.
    /// </summary>
    public Error? Refusal()
    {
        // Names compare ordinally, so names differing only in case are two globals. The first
        // refusal wins, and a bad name is reported before a repeat.
        var taken = new HashSet<string>(StringComparer.Ordinal);
        foreach (var variable in Variables)
        {
            if (!Variable.IsValidName(variable.Name))
            {
                return EnvironmentErrors.InvalidVariableName(variable.Name);
            }
            if (!taken.Add(variable.Name))
            {
                return EnvironmentErrors.VariableNameTaken(variable.Name);
            }
        }
        return null;
    }

    /// <summary>True when <paramref name="other"/> holds equal variables in the same order.</summary>
    public bool Equals(GlobalVariables? other) =>
        other is not null && Variables.SequenceEqual(other.Variables);

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Each variable is hashed in order to match the SequenceEqual in Equals, so equal sets
        // hash alike. A record's default would compare the list reference instead.
        var hash = new HashCode();
        foreach (var variable in Variables)
        {
            // Order counts: the same globals in another order give another hash and are not equal.
            // Any two empty sets, None among them, are equal.
            hash.Add(variable);
        }
        return hash.ToHashCode();
    }
}
