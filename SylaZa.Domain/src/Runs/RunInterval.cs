namespace SylaZa.Domain.Runs;

/// <summary>
/// How often a <see cref="RunSchedule"/> runs: either every so often or once a
/// day at a time of day, never both.
/// </summary>
public sealed record RunInterval
{
    /// <summary>Every 5, 15 or 30 minutes, or every 1, 6 or 12 hours: the
    /// spaces a schedule may run at. Nothing closer together than that is
    /// offered.</summary>
    public static IReadOnlyList<TimeSpan> Spaces { get; } =
    [
        TimeSpan.FromMinutes(5),
        TimeSpan.FromMinutes(15),
        TimeSpan.FromMinutes(30),
        TimeSpan.FromHours(1),
        TimeSpan.FromHours(6),
        TimeSpan.FromHours(12),
    ];

    private RunInterval(TimeSpan? every, TimeOnly? dailyAt)
    {
        Every = every;
        DailyAt = dailyAt;
    }

    /// <summary>How long after a run starts the next begins, or
    /// <see langword="null"/> when it happens once a day at
    /// <see cref="DailyAt"/>.</summary>
    public TimeSpan? Every { get; }

    /// <summary>The time of day every run takes place, or
    /// <see langword="null"/> when it happens every <see cref="Every"/>.</summary>
    public TimeOnly? DailyAt { get; }

    public static RunInterval Of(TimeSpan space)
    {
        // Any other span is refused, even a whole multiple such as 2 hours.
        if (!Spaces.Contains(space))
            throw new ArgumentOutOfRangeException(nameof(space), space, "A schedule runs every 5, 15 or 30 minutes, or every 1, 6 or 12 hours.");
        return new RunInterval(space, dailyAt: null);
    }

    /// <summary>Once a day, at <paramref name="at"/>. Seconds are cleared,
    /// because the schedule is no finer than a minute.</summary>
    public static RunInterval Daily(TimeOnly at) =>
        new(every: null, dailyAt: new TimeOnly(at.Hour, at.Minute));

    /// <summary>The next run to make, strictly after <paramref name="after"/>
    /// and never before <paramref name="since"/>, the time the schedule was
    /// switched on.</summary>
    public DateTimeOffset NextAfter(DateTimeOffset since, DateTimeOffset after, TimeZoneInfo zone)
    {
        ArgumentNullException.ThrowIfNull(zone);

        if (Every is { } space)
        {
            // Before the start the first run is one space after it, not at it.
            if (after < since)
                return since + space;

            // Count the whole spaces elapsed since the start. The next run
            // falls one space after them.
            var passed = (after - since).Ticks / space.Ticks + 1;
            return since + TimeSpan.FromTicks(space.Ticks * passed);
        }

        // Walk forward a day at a time until strictly after `after`.
        var local = TimeZoneInfo.ConvertTime(after, zone);
        var day = DateOnly.FromDateTime(local.DateTime);
        // Ends within a day or two, because some day's time of day is always later than after.
        for (var offset = 0; ; offset++)
        {
            var date = day.AddDays(offset);
            // DailyAt is set whenever Every is null, since both factories set exactly one of them.
            var utc = date.ToDateTime(DailyAt!.Value);
            // Use the offset the zone has on that day, not the offset of
            // `after`. A daylight-saving change can fall in between.
            var at = new DateTimeOffset(utc, zone.GetUtcOffset(utc));
            if (at > after)
                return at;
        }
    }
}
