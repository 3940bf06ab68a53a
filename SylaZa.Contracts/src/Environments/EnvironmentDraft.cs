using System;
using System.Collections.Generic;
using System.Linq;

namespace SylaZa.Contracts.Environments;

/// <summary>What the Variables editor is editing an environment as.</summary>
/// <remarks>
/// <para>
/// Sensitive values are handled like Headers' header values: the editor mounts without them and
/// takes them separately, so one of them never enters the editor's model — it crosses in memory,
/// and what comes back still reads "Password" but never "hunter2". <see cref="SecretsUnread"/> is
/// how that survives an answer coming back: without it, an open that had to leave the values
/// behind because the store was locked would hand the editor nothing, and the grid would mount as
/// if the environment had none — and saving it would write them away. Unknown is a state of its
/// own, and the editor leaves the save alone until those values have been read for real.
/// </para>
/// <para>
/// <see cref="SecretsCopiedFrom"/> is the other kind of secret: one the editor was not shown, but
/// that does have to be written — an environment copied here arrives with its source's values
/// sealed under the source's id, and a draft that is never saved has not earned a key of its own,
/// so the save stage's commit hands the shell the source and the shell copies them across under
/// the draft's id before committing it. The copy happens only when something was shown over it
/// (<see cref="SecretsUnread"/> is false): a draft opened normally wrote this environment last, its
/// reads are complete and its seal is the current one, so the editor never adopts a source — the
/// shell leaves the source's secrets alone for the editor to read on mount.
/// </para>
/// </remarks>
public sealed record EnvironmentDraft
{
    /// <summary>Environment id.</summary>
    public required Guid Id { get; init; }

    /// <summary>Environment name as typed.</summary>
    public required string Name { get; init; }

    /// <summary>Editor rows of what are known in plain. No row with secret set carries a value.</summary>
    public IReadOnlyList<VariableDraft> Variables { get; init; } = [];

    /// <summary>
    /// Why <see cref="Variables"/> might be missing values — true when the open had to leave
    /// sensitive ones behind (seal locked, or not sealed at all while secrets exist) and not a
    /// single plain one survived to contain the outage signal.
    /// </summary>
    /// <remarks>
    /// Rare (sensitive values exist for most real environments) and unfixable from inside the
    /// editor — the values are not in it. The answer is the shell's, and the action row opens
    /// with it.
    /// </remarks>
    public bool SecretsUnread { get; init; }
    /// <summary>
    /// The source environment whose sealed values the save copies under this draft's id; null when
    /// there is none. It is part of equality, so a draft with a source never equals the same draft
    /// without one.
    /// </summary>
    public Guid? SecretsCopiedFrom { get; init; }

    /// <summary>Compared by content: the rows are compared one by one, names ordinally.</summary>
    public bool Equals(EnvironmentDraft? other) =>
        other is not null
        && Id == other.Id
        && string.Equals(Name, other.Name, StringComparison.Ordinal)
        && Variables.SequenceEqual(other.Variables)
        && SecretsUnread == other.SecretsUnread
        && SecretsCopiedFrom == other.SecretsCopiedFrom;

    /// <summary>
    /// Equals is replaced so that Variables compare row by row, and the hash has to follow: the
    /// same fields, Name ordinal, rows in order. Two equal drafts built on different list instances
    /// then land in the same bucket.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(Id);
        // The hash uses the ordinal comparer, matching the ordinal comparison in Equals.
        hash.Add(Name, StringComparer.Ordinal);
        // Each row is added in sequence to match SequenceEqual, so reordering rows changes both
        // equality and hash. Adding the list itself would hash its reference.
        foreach (var variable in Variables)
            hash.Add(variable);
        hash.Add(SecretsUnread);
        hash.Add(SecretsCopiedFrom);
        return hash.ToHashCode();
    }
}

/// <summary>One read back, ready to be written to disk.</summary>
public sealed record EnvironmentExport
{
    /// <summary>
    /// Where the file goes, without the timestamp: the shell appends one at the moment the file is
    /// opened, because a dialog left open should not produce a name that has long since ceased to
    /// be true.
    /// </summary>
    public required string FileName { get; init; }

    /// <summary>
    /// Record equality compares this by memory region, not byte by byte. Two exports holding the
    /// same bytes in separate buffers are not equal.
    /// </summary>
    public required System.ReadOnlyMemory<byte> Content { get; init; }
}

/// <summary>What an import both answers with — the draft to hand the editor — and remembers.</summary>
/// <remarks>
/// Starts a draft that has never been saved (no id of its own yet). Nothing the import produces
/// exists anywhere until the editor saves: no environment record, no sealed values, no draft id —
/// so closing the tab instead of saving it leaves what it left before.
/// </remarks>
public sealed record EnvironmentImport
{
    /// <summary>An outcome that is never handed to the editor.</summary>
    public required EnvironmentImportOutcome Outcome { get; init; }

    /// <summary>
    /// Empty unless set, which is what Unreadable and NotAnEnvironment return. A non-zero Skipped
    /// also leaves Variables empty.
    /// </summary>
    public string Name { get; init; } = string.Empty;
    public IReadOnlyList<VariableDraft> Variables { get; init; } = [];

    /// <summary>
    /// Rows the file carried that there was no room for. A non-zero count produces no variables:
    /// a handful of the file's variables is the same outage as none at all, only quieter.
    /// </summary>
    public int Skipped { get; init; }

    /// <summary>The file could not be read at all.</summary>
    public static EnvironmentImport Unreadable() => new() { Outcome = EnvironmentImportOutcome.Unreadable };

    /// <summary>Parses as JSON and is not an environment — a collection, say.</summary>
    public static EnvironmentImport NotAnEnvironment() =>
        new() { Outcome = EnvironmentImportOutcome.NotAnEnvironment };

    /// <summary>
    /// Compared by content: rows in order, names ordinally, so two imports of the same file compare
    /// equal.
    /// </summary>
    public bool Equals(EnvironmentImport? other) =>
        other is not null
        && Outcome == other.Outcome
        && string.Equals(Name, other.Name, StringComparison.Ordinal)
        && Variables.SequenceEqual(other.Variables)
        && Skipped == other.Skipped;

    /// <summary>
    /// Mirrors Equals field for field, so imports that are equal hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(Outcome);
        hash.Add(Name, StringComparer.Ordinal);
        foreach (var variable in Variables)
            hash.Add(variable);
        hash.Add(Skipped);
        return hash.ToHashCode();
    }
}
