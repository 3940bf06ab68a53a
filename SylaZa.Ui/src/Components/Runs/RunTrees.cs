namespace SylaZa.Ui.Components.Runs;

/// <summary>
/// The run-report trees - one per run the caller still holds a report for, with the semaphore that
/// serialises building each one's rows (two prepares racing would double the leaves).
/// </summary>
/// <remarks>
/// At most <see cref="MaximumRuns"/> runs are kept; past that the least recently used run's tree is dropped.
/// </remarks>
internal sealed class RunTrees
{
    public const int MaximumRuns = 32;

    private readonly Lock _gate = new();

    /// <summary>
    /// The dictionary finds a run's node; the list orders those nodes from least to most recently
    /// used, and both must change together under _gate.
    /// </summary>
    private readonly Dictionary<Guid, LinkedListNode<(Guid Run, SemaphoreSlim Gate, RunTreeLayout Layout)>> _trees = new();

    private readonly LinkedList<(Guid Run, SemaphoreSlim Gate, RunTreeLayout Layout)> _used = new();

    /// <summary>The run's gate and layout, creating both - and dropping the least recently used run's, past
    /// <see cref="MaximumRuns"/> - when none is held for the run yet.</summary>
    public (SemaphoreSlim Gate, RunTreeLayout Layout) Of(Guid run)
    {
        using (_gate.EnterScope())
        {
            if (_trees.TryGetValue(run, out var node))
            {
                // Moving the hit to the tail makes the head always the least recently used run.
                _used.Remove(node);
                _used.AddLast(node);
            }
            else
            {
                node = _used.AddLast((run, new SemaphoreSlim(1, 1), new RunTreeLayout()));
                _trees[run] = node;
                // Only a new run can push the count past the limit, so at most one entry is
                // dropped per call; the new run sits at the tail and is never the one removed.
                while (_used.Count > MaximumRuns && _used.First is { } oldest)
                {
                    // The dropped run's semaphore is not disposed here, since a caller may still
                    // be holding or awaiting it.
                    _used.RemoveFirst();
                    _trees.Remove(oldest.Value.Run);
                }
            }
            return (node.Value.Gate, node.Value.Layout);
        }
    }

    /// <summary>Drops the run's gate and layout, so its next <see cref="Of"/> starts a fresh tree.</summary>
    public void Forget(Guid run)
    {
        // Removing an unknown run does nothing; a caller still holding the old gate and layout
        // keeps using objects no longer shared.
        using (_gate.EnterScope())
            if (_trees.Remove(run, out var node))
                _used.Remove(node);
    }

    /// <summary>
    /// Looks only and leaves recency alone, unlike Of.
    /// </summary>
    public bool Keeps(Guid run)
    {
        using (_gate.EnterScope())
            return _trees.ContainsKey(run);
    }
}
