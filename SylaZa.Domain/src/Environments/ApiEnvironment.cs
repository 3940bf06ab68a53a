using Jalronor.Sdk.Domain;

namespace SylaZa.Domain.Environments;

/// <summary>
/// A named set of variables owned by one collection — the `environments`
/// array of `renromex.json`.
/// </summary>
/// <remarks>
/// <para>Identity (<see cref="Entity{TKey}.Id"/>) is the
/// <see cref="EnvironmentId"/>, so the same data can exist twice
/// without identity collision.</para>
/// <para>A variable, by contrast, is addressed by its <see cref="Variable.Name"/> within the
/// environment that owns it — that is how `{{name}}`, `pm.variables` reads and extractions all reach
/// one — and two variables of one environment do not share a name.</para>
/// <para>
/// Immutable and self-validating: a <see cref="ApiEnvironment"/> is named with a non-blank name of
/// at most <see cref="MaximumNameLength"/> characters, and its <see cref="Variable"/>s are every one named
/// with <see cref="Variable.IsValidName"/>'s grammar and no two sharing one.
/// An environment that arrives as data — the carrier's restore —
/// is checked by <see cref="RefusalBeside"/> before the collection is used, once the rest
/// of its environments are in hand.
/// </para>
/// </remarks>
public sealed class ApiEnvironment : Entity<EnvironmentId>
{
    /// <summary>Maximum length of a <see cref="Name"/>.</summary>
    public const int MaximumNameLength = 60;

    /// <summary>
    /// The display name — the same title the rename dialogue owns.
    /// </summary>
    public string Name { get; private init; } = string.Empty;

    /// <summary>
    /// The named variables the environment records, each addressed by its <see cref="Variable.Name"/>
    /// within it.
    /// </summary>
    public IReadOnlyList<Variable> Variables { get; private init; } =
        Array.Empty<Variable>();

    /// <summary>
    /// Only Restore builds an environment, so its name is always trimmed and its variables are
    /// always a list of its own.
    /// </summary>
    private ApiEnvironment() { }

    /// <summary>
    /// Restores one environment from its data — the carrier's entry for the
    /// <c>environments</c> array of a collection document. The copies are taken; check the whole
    /// collection, among them this environment and its neighbours, with
    /// <see cref="RefusalBeside"/> before using it.
    /// </summary>
    public static ApiEnvironment Restore(
        EnvironmentId id, string name, IEnumerable<Variable> variables)
    {
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(variables);
        // Restore refuses nothing but null. A blank, overlong or taken name and badly named
        // variables all pass until RefusalBeside runs.
        return new ApiEnvironment
        {
            Id = id,
            Name = name.Trim(),
            Variables = new List<Variable>(variables)
        };
    }

    /// <summary>
    /// What was refused for this environment beside its <paramref name="others"/> — its name among
    /// theirs, then the names of its variables.
    /// </summary>
    public Error? RefusalBeside(IEnumerable<ApiEnvironment> others)
    {
        ArgumentNullException.ThrowIfNull(others);
        // Pass the others without this environment itself, or its own name matches and comes back
        // as taken.
        var error = NameRefusal(Name, others.Select(other => other.Name));
        if (error is not null)
        {
            return error;
        }
        // Two variables sharing a name would leave expansion and pm.variables with a choice between
        // them.
        var taken = new HashSet<string>(StringComparer.Ordinal);
        // The first refusal wins, and a bad name is reported before a repeat. Names compare
        // ordinally here, so "Id" and "id" are two variables, unlike environment names.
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

    /// <summary>
    /// What was refused for a name among the <paramref name="others"/> — the one way the environment
    /// and rename dialogues check a name.
    /// </summary>
    public static Error? NameRefusal(string? name, IEnumerable<string> others)
    {
        ArgumentNullException.ThrowIfNull(others);
        // A null or all-space name counts as blank. Length is counted after trimming, so " Dev "
        // is 3 characters.
        var trimmed = name?.Trim() ?? string.Empty;
        if (trimmed.Length == 0)
        {
            return EnvironmentErrors.NameRequired();
        }
        if (trimmed.Length > MaximumNameLength)
        {
            return EnvironmentErrors.NameTooLong(MaximumNameLength);
        }
        // Both sides are trimmed and case is ignored, so " Dev " takes "dev". With no others there
        // is no clash.
        return others.Any(other =>
            string.Equals(other.Trim(), trimmed, StringComparison.OrdinalIgnoreCase))
            ? EnvironmentErrors.NameTaken(trimmed)
            : null;
    }
}
