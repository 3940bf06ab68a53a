using System;
using System.Collections.Generic;
using System.Linq;

namespace SylaZa.Contracts.Environments;

/// <summary>
/// What the editor is editing, and what the read that filled it found broken on the way in.
/// </summary>
/// <remarks>
/// Two outcomes the editor has to render and that are not about the variables themselves, so
/// they ride on the draft: an unreadable seal the panel must put a message above rather than a
/// menu item, and a file that is there but not this type — which the editor must never mount as
/// empty, because empty is what it shows before the first Save and saving over an unrecognized
/// file is the one thing it has no right to do.
/// </remarks>
public sealed record GlobalVariablesDraft
{
    public IReadOnlyList<VariableDraft> Variables { get; init; } = [];

    /// <summary>
    /// Why <see cref="Variables"/> might be missing values — true when the open had to leave
    /// sensitive ones behind (seal locked, or not sealed at all), not false when they turned out
    /// not to be there.
    /// </summary>
    /// <remarks>
    /// A display concern, never a resolution one: resolution resolves "no value" to the same
    /// literal either way and the gate replays the grid's blanks over exactly those names either
    /// way, so the same expression fails the same way with or without this set. The false reading
    /// is for the honest case — first run, nothing sealed yet — which no indicator is owed.
    /// </remarks>
    public bool SecretsUnread { get; init; }
    /// <summary>
    /// Compared and hashed ordinally. Null and any string, or two strings that differ only in case,
    /// make different drafts.
    /// </summary>
    public string? MovedAside { get; init; }

    /// <summary>
    /// There is no id or name here. A globals draft is equal to another only by its rows in order,
    /// SecretsUnread and MovedAside.
    /// </summary>
    public bool Equals(GlobalVariablesDraft? other) =>
        other is not null
        && Variables.SequenceEqual(other.Variables)
        && SecretsUnread == other.SecretsUnread
        && string.Equals(MovedAside, other.MovedAside, StringComparison.Ordinal);

    /// <summary>
    /// The hash covers the same fields as Equals, with rows in order and MovedAside ordinal.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        foreach (var variable in Variables)
            hash.Add(variable);
        hash.Add(SecretsUnread);
        hash.Add(MovedAside, StringComparer.Ordinal);
        return hash.ToHashCode();
    }
}
