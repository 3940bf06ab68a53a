namespace Jalronor.Sdk.Application.UnitOfWork;

/// <summary>The queue of effects held until the scope's unit of work commits.</summary>
public sealed class AfterCommitEffects : IAfterCommitEffects
{
    private readonly List<Func<CancellationToken, Task>> _effects = [];

    public void Enqueue(Func<CancellationToken, Task> effect)
    {
        ArgumentNullException.ThrowIfNull(effect);
        lock (_effects)
        {
            _effects.Add(effect);
        }
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        Func<CancellationToken, Task>[] queued;
        lock (_effects)
        {
            queued = [.. _effects];
            _effects.Clear();
        }

        foreach (var effect in queued)
        {
            await effect(cancellationToken).ConfigureAwait(false);
        }
    }

    public void Discard()
    {
        lock (_effects)
        {
            _effects.Clear();
        }
    }
}
