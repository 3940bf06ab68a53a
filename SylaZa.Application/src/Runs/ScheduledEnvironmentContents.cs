using SylaZa.Application.Requests;
using SylaZa.Domain.Environments;
using SylaZa.Domain.Requests;
using Jalronor.Sdk.Desktop.Projects;

namespace SylaZa.Application.Runs;

// Which environment a scheduled run is in follows the collection's *current* active
// environment, which the caller can change at any time, so a schedule stores nothing about
// it. The day this is wrong is the day the trigger files its run, so the system picks the
// collection up from the same store (`ICollectionContentRepository`) in the same shape,
// just on its own background stack. That starts
// under this decorator, which takes the read the scheduler always makes before it touches
// anything of its own: while one is open, a read of that collection (the projection's
// `ReadAsync`, which is all the scheduler reads) carries the environment the schedule was
// written in. The scheduler names no environment on that path, so the store alone is the
// source of truth.
//
// Keyed to the collection *and* the ambient context, never to "the schedule being built":
// the read travels in the stage's before-run hook but the run itself (a `RunRunner` sibling)
// runs later, still inside the write the scheduler opened, and a reconciling write saves
// once per collection (`CoalescedRunScheduler`). A second ambient value would have to be
// carried through both facts to name the schedule; keying to the collection names the same
// thing, because a collection has one current environment at a time and a schedule runs
// against that one (same spec, "how a trigger resolves the environment"). Outside a
// scheduled run the ambient is empty and every read is the caller's, which is the
// absolute-zero invariant holding.
//
// A save passes straight through. A reconciling save is still an overwrite of the whole
// table, so the pick has to ride it: the row it carries is `CollectionContent.CopiedAs` the one
// it read, whose environment is the schedule's and not the store's. The write then puts back
// the environment the store already holds, so the schedule's pick never reaches the table.

/// <summary>
/// The decorator that makes a scheduled proposal resolve its triggers against the environment
/// the schedule was written in, whatever the open workspace's environment is. It passes every
/// proposal the scheduler makes through to the table the catalogue reads and writes, changed
/// only in the one row.
/// </summary>
/// <remarks>
/// The pick is ambient for the same reason the schedule's identity is: it is decided before
/// <see cref="RunScheduler"/> starts to reconcile it, and read back where the trigger file is
/// built, a sibling <see cref="RunRunner"/> further down the same write. A caller scope here
/// is two systems from the context that decides, so it travels on the scope.
/// </remarks>
public sealed class ScheduledEnvironmentContents : ICollectionContentRepository
{
    // The open environment does not leak, and the inner store cannot stop it: its read
    // returns the live aggregate of the ambient it has, while the collection lock guards
    // only the proposal's own copy, so a doing that mutates its aggregate once the work
    // stops would change a stored row it no longer owns (the collection's pick).
    private readonly ICollectionContentRepository _inner;

    /// <param name="inner">
    /// The store behind it. Under `DataDir` injected like the others
    /// (<c>Also.cs</c>, <c>Program.cs</c>): a second
    /// workspace would read this one's pick, because the slot is static, but only while one
    /// is open, and a scheduled run is the only thing that opens one.
    /// </param>
    public ScheduledEnvironmentContents(ICollectionContentRepository inner)
    {
        // Null is rejected here so a missing store fails at construction instead of on the first
        // read or save.
        ArgumentNullException.ThrowIfNull(inner);

        _inner = inner;
    }

    /// <summary>
    /// Replaces the ambient for the rest of this dynamic scope and puts the one that was there
    /// back when it is disposed, so a run the schedule files after its write ends resolves
    /// from the open workspace again.
    /// </summary>
    /// <remarks>
    /// Instance-free on purpose: the scheduler's proposal reaches this store through no
    /// reference of the scheduler's, the same way the ambient schedule does.
    /// </remarks>
    public static IDisposable Use(SavedProjectId collection, EnvironmentId? environment)
    {
        // Captured before the slot is replaced so disposing the returned scope restores exactly
        // this value, which lets scopes nest.
        var before = Current.Value;

        // A null environment clears the slot rather than recording a pick, so inside that scope
        // every read of the collection comes back as stored.
        Current.Value = environment is { } chosen ? new Chosen(collection, chosen) : null;

        // Disposal order matters: disposing an outer scope before an inner one leaves the outer's
        // earlier value in the slot.
        return new Restoring(before);
    }

    // The collection a scheduled run is open for and the environment it resolves against.
    private sealed record Chosen(SavedProjectId Collection, EnvironmentId Environment);

    // Per context, because the proposal's fact resolves in a satellite that task-hops from
    // the one that wrote it. Null for every read outside a scheduled run.
    private static readonly AsyncLocal<Chosen?> Current = new();

    /// <summary>
    /// Reads of any other collection, or reads outside a Use scope, return the inner store's result
    /// untouched.
    /// </summary>
    public async Task<StoredContent> ReadAsync(SavedProjectId collection, CancellationToken cancellationToken)
    {
        var stored = await _inner.ReadAsync(collection, cancellationToken).ConfigureAwait(false);

        // The proposal's before-run hook read the ambient schedule first and named it in here;
        // a `RunRunner` sibling that reads with no schedule open gets the collection's pick
        // back, which is the `5.15` read the schedule never saw.
        if (Current.Value is { } chosen && chosen.Collection == collection)
        {
            // The pick is applied to the instance the inner store returned, not to a copy; the
            // result of SelectEnvironment is not checked here, so a pick it rejects leaves the
            // stored environment in place.
            stored.Content.SelectEnvironment(chosen.Environment);
        }

        return stored;
    }

    /// <summary>
    /// Only a save of the collection named by the open scope is rewritten; every other save goes to
    /// the inner store as given.
    /// </summary>
    public async Task SaveAsync(CollectionContent content, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(content);

        // Everything else has no interest in this: only the day a proposal is writing a
        // schedule is its copy of the pick the store's, and writing that is what the pending
        // key exists to stop (`RunScheduleHandlers`).
        if (Current.Value is not { } chosen || chosen.Collection != content.Id)
        {
            // With no open scope, or one for a different collection, the content is saved exactly
            // as passed in.
            await _inner.SaveAsync(content, cancellationToken).ConfigureAwait(false);
            return;
        }

        // The write follows read -> doing -> write: this read is the same slot the stage's
        // and the schedule's own were, all three supplied by `ScheduledProposalRequirement`,
        // and it closes before the put below (`with drawn hook/sibling`).
        var stored = await _inner.ReadAsync(content.Id, cancellationToken).ConfigureAwait(false);

        // Copied, not taken, for the reason `CoalescedRunScheduler` copies before it
        // reconciles: this instance may be the aggregate the doing is built over, and a save
        // that aborts, throws, or is interrupted must not have mutated it. A collection that
        // was never opened has no pick, and `CopiedAs` is what gives it the name the table
        // has always kept it under.
        var picked = content.CopiedAs(content.Id);

        // The write this save answers only ever changes what this scheduled proposal reconciles
        // against, the triggers and the pending key: every other field is the caller's, and the
        // caller may have written (this handler included) while the doing ran. So the environment
        // gets the stored value back instead of the schedule's pick.
        if (picked.SelectEnvironment(stored.Content.ActiveEnvironment).IsFailure)
        {
            // A pick that cannot be resolved is no pick at all: the trigger then fails on
            // `EnvironmentNotActive`, naming what is missing, instead of running against a
            // table that never had it.
            picked.SelectEnvironment(null);
        }

        // What reaches the store is the copy carrying the stored environment, or none, never the
        // scheduled pick; the content passed in keeps its pick.
        await _inner.SaveAsync(picked, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Removal ignores the ambient pick entirely.
    /// </summary>
    public Task RemoveAsync(SavedProjectId collection, CancellationToken cancellationToken)
        => _inner.RemoveAsync(collection, cancellationToken);

    // What `Use` puts back when its scope ends: either nothing, or the scope the proposal's
    // sibling nests inside its own.
    private sealed class Restoring(Chosen? before) : IDisposable
    {
        /// <summary>
        /// Runs on the context that disposes; AsyncLocal changes made in an awaited child do not
        /// flow back to the caller, so dispose where Use was called.
        /// </summary>
        public void Dispose()
            => Current.Value = before;
    }
}
