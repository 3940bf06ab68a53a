/*
 * Picks a name for an environment that does not clash, ignoring case, with the names already
 * taken. HandleAsync chooses by naming mode. It can give a fresh localized name numbered upward, a
 * copy name built from the original, or an imported name that becomes a copy name only on a clash.
 * Copy names are cut so the formatted result fits the name length limit, without splitting
 * surrogate pairs.
 */
using SylaZa.Contracts.Environments;
using Jalronor.Sdk.Application.Handlers;
using Microsoft.Extensions.Localization;

namespace SylaZa.Ui.Components.Environments;

[Jalronor.Sdk.Application.Commands.NotCountedAsFeature]
public sealed record NameEnvironment(
    IReadOnlyList<string> Taken,
    EnvironmentNaming Naming,
    string? Original = null) : Jalronor.Sdk.Application.Queries.IQuery<string>;

internal sealed class NameEnvironmentHandler : IQueryHandler<NameEnvironment, string>
{
    private const int MaxNameLength = EnvironmentLimits.NameMaximumLength;

    private readonly IStringLocalizer<EnvironmentsDialog> _text;

    public NameEnvironmentHandler(IStringLocalizer<EnvironmentsDialog> text)
    {
        ArgumentNullException.ThrowIfNull(text);
        _text = text;
    }

    public Task<string> HandleAsync(NameEnvironment query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(query.Taken);

        // Any naming value other than Copy or Imported falls through to Added, which ignores
        // Original.
        var name = query.Naming switch
        {
            EnvironmentNaming.Copy => CopyName(query.Original ?? string.Empty, Trimmed(query.Taken)),
            EnvironmentNaming.Imported => Imported(query.Original ?? string.Empty, query.Taken),
            _ => Added(query.Taken),
        };
        return Task.FromResult(name);
    }

    /// <summary>The first free name counting up, compared without regard to case.</summary>
    private string Added(IReadOnlyList<string> taken)
    {
        // Unlike the copy paths, Added compares names as given, without trimming either side.
        var owned = new HashSet<string>(taken, StringComparer.OrdinalIgnoreCase);
        var candidate = _text["EnvironmentsDialog_NewName"].Value;
        // The unnumbered name counts as the first. If it is taken, numbered 2 is tried, then 3,
        // and so on.
        var number = 2;
        while (owned.Contains(candidate))
        {
            candidate = _text["EnvironmentsDialog_NewNameNumbered", number].Value;
            number++;
        }
        return candidate;
    }

    /// <summary>
    /// The imported name, turned into a copy name only when it is already taken.
    /// </summary>
    private string Imported(string read, IReadOnlyList<string> taken)
    {
        // A blank imported name is replaced by the new-environment name. A non-blank one keeps its
        // surrounding whitespace in the result, and only the clash check trims it.
        var name = read.Trim().Length > 0 ? read : _text["EnvironmentsDialog_NewName"].Value;
        var owned = Trimmed(taken);
        return owned.Contains(name.Trim()) ? CopyName(name, owned) : name;
    }

    /// <summary>The first copy name left free. Surrounding whitespace and case are ignored.</summary>
    private string CopyName(string original, HashSet<string> taken)
    {
        var copy = 1;
        while (true)
        {
            var candidate = Copy(original, copy);
            if (!taken.Contains(candidate.Trim()))
            {
                return candidate;
            }
            copy++;
        }
    }

    /// <summary>
    /// The first copy's name, copy 2's and the rest. The copy's own number is written too, so the
    /// name must drop before the number can.
    /// </summary>
    private string Copy(string original, int copy)
    {
        // Named(string.Empty) measures the fixed text the format adds for this copy number, so
        // count is how many characters of the original fit. If the limit were 50 and the format
        // added 10 characters, 40 would remain.
        var count = Math.Max(MaxNameLength - Named(string.Empty).Length, 0);
        if (original.Length <= count)
        {
            return Named(original);
        }

        // Cutting right after a high surrogate would split a pair, so the cut moves back one
        // character.
        var cut = count > 0 && char.IsHighSurrogate(original[count - 1]) ? count - 1 : count;
        return Named(original[..cut].TrimEnd());

        string Named(string cut)
            => copy == 1
                ? _text["EnvironmentsDialog_CopyName", cut].Value
                : _text["EnvironmentsDialog_CopyNameNumbered", cut, copy].Value;
    }

    private static HashSet<string> Trimmed(IReadOnlyList<string> taken)
    {
        var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var name in taken)
        {
            result.Add(name.Trim());
        }
        return result;
    }
}
