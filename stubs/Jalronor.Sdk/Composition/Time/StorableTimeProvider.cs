// Stand-in for the maker's SDK (Jalronor.Sdk.Composition.Time), which is not to be had: written from its callers.
namespace Jalronor.Sdk.Composition.Time;

/// <summary>
/// The system clock, giving out instants cut to whole milliseconds, so that a time stored and read back
/// equals the one given out. Timers, time zones and timestamps are the system's.
/// </summary>
public sealed class StorableTimeProvider : TimeProvider
{
    private StorableTimeProvider()
    {
    }

    /// <summary>The one instance, over <see cref="TimeProvider.System"/>.</summary>
    public static new StorableTimeProvider System { get; } = new();

    public override DateTimeOffset GetUtcNow()
    {
        DateTimeOffset now = TimeProvider.System.GetUtcNow();
        return now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMillisecond));
    }
}
