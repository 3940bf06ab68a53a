using SylaZa.Contracts.Requests;

namespace SylaZa.Application.Requests;

/// <summary>
/// Validates the scope settings the editor drew, so the screen can mark what a
/// save would turn away.
/// </summary>
/// <remarks>
/// <para>
/// A variable's name is checked as an environment's variable name is; a header's
/// name and an authorization's shape are checked as a request's own rows and
/// credentials are. The per-group validity flags are what the editor marks with.
/// </para>
/// </remarks>
public static class ScopeSettingsChecks
{
    /// <summary>
    /// The reason each of <paramref name="names"/> is not a usable variable name,
    /// position for position; a name every check accepts answers none.
    /// </summary>
    public static IReadOnlyList<ScopeVariableRefusal?> RefusalsOf(IReadOnlyList<string> names)
    {
        ArgumentNullException.ThrowIfNull(names);

        // Counted over every name, so a name held twice is refused at each of its positions.
        Dictionary<string, int> counts = CountsOf(names);

        // Sized to match names, so position i always answers names[i].
        ScopeVariableRefusal?[] refusals = new ScopeVariableRefusal?[names.Count];

        // An empty name keeps its position and takes no refusal.
        for (int property = 0; property < names.Count; property++)
        {
            refusals[property] = RefusalOf(names[property], counts);
        }

        return refusals;
    }

    /// <summary>
    /// Whether each of <paramref name="settings"/>'s groups would save, the
    /// variables checked as <see cref="RefusalsOf"/> does.
    /// </summary>
    public static ScopeSettingsValidity ValidityOf(ScopeSettingsDraft settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        return new ScopeSettingsValidity
        {
            Variables = VariablesAreValid(settings.Variables),
            Headers = HeadersAreValid(settings.Headers),
            Auth = AuthIsValid(settings.Auth),
        };
    }

    /// <summary>
    /// Whether <paramref name="variables"/> would save: a duplicate is counted over
    /// the whole list, and a row holding a value but no name is refused.
    /// </summary>
    private static bool VariablesAreValid(IReadOnlyList<SylaZa.Contracts.Environments.VariableDraft> variables)
    {
        // Every row's name is gathered, placeholder rows included. That way a duplicate is counted
        // over the whole list, as RefusalsOf counts.
        string[] names = new string[variables.Count];
        for (int property = 0; property < variables.Count; property++)
        {
            names[property] = variables[property].Name;
        }

        Dictionary<string, int> counts = CountsOf(names);

        for (int property = 0; property < variables.Count; property++)
        {
            SylaZa.Contracts.Environments.VariableDraft variable = variables[property];

            // A row with neither a name nor a value is a placeholder, not an entry.
            if (variable.Name.Length == 0 && variable.Value.Length == 0)
            {
                continue;
            }

            // A value with no name refuses the group, so ("", "x") makes it invalid. So does a
            // name held twice, or one that fails the name check.
            if (variable.Name.Length == 0 || RefusalOf(variable.Name, counts).HasValue)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Whether each header of <paramref name="headers"/> has a valid name.
    /// </summary>
    private static bool HeadersAreValid(IReadOnlyList<RequestRow> headers)
    {
        foreach (RequestRow header in headers)
        {
            // The first bad name ends the scan; an empty list is valid.
            if (!RequestTables.IsValidHeaderName(header.Name))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Whether <paramref name="auth"/> would take its shape; other kinds of
    /// credential hold nothing to refuse.
    /// </summary>
    private static bool AuthIsValid(AuthDraft auth) => auth.Type switch
    {
        AuthType.Basic => RequestAuths.IsValidUser(auth.User),
        AuthType.ApiKey => RequestAuths.IsValidKeyName(auth.KeyName, auth.KeyLocation),
        _ => true,
    };

    /// <summary>
    /// How many times each name of <paramref name="names"/> is held, an empty one
    /// along.
    /// </summary>
    private static Dictionary<string, int> CountsOf(IReadOnlyList<string> names)
    {
        // Ordinal, so "Token" and "token" are counted apart and are not duplicates of each other.
        // For ["a", "a", "b"] this gives a = 2 and b = 1.
        var counts = new Dictionary<string, int>(names.Count, StringComparer.Ordinal);

        foreach (string name in names)
        {
            // An unseen name reads as 0 here and is stored as 1.
            counts[name] = counts.GetValueOrDefault(name) + 1;
        }

        return counts;
    }

    /// <summary>
    /// The refusal of <paramref name="name"/>: not a valid name, or a name held more
    /// than once; an empty name takes none.
    /// </summary>
    private static ScopeVariableRefusal? RefusalOf(string name, Dictionary<string, int> counts)
    {
        // Checked first, so an empty name never reaches the variable-name check or the duplicate
        // count.
        if (name.Length == 0)
        {
            return null;
        }

        // A name that fails both checks reports Invalid rather than Taken.
        if (!SylaZa.Application.Environments.EnvironmentChecks.IsValidVariableName(name))
        {
            return ScopeVariableRefusal.Invalid;
        }

        return counts.GetValueOrDefault(name) > 1 ? ScopeVariableRefusal.Taken : null;
    }
}
