namespace SylaZa.Contracts.Runs;

// Bounds the dialog, the schedulers and the drawer share; one place, so the
// store's refusals and the draft's own limits cannot drift.
public static class RunLimits
{
    public const int MinimumIterations = 1;
    public const int MaximumIterations = 100;
    /// <summary>
    /// 10,000 ms, ten seconds.
    /// </summary>
    public const int MaximumDelayMilliseconds = 10000;
    public const int MaximumDataRows = 10000;
    /// <summary>
    /// Typed long, like file lengths; 50L * 1024 * 1024 = 52,428,800 bytes.
    /// </summary>
    public const long MaximumDataFileBytes = 50L * 1024 * 1024;
    public const int MaximumSchedules = 10;
    public const int PreviewDataRows = 5;
}

// The interval menu's frozen presets.
public enum RunScheduleInterval
{
    /// <summary>
    /// The preset's position is stored, not a duration: Daily is 6 as a menu entry, not six of
    /// anything.
    /// </summary>
    FiveMinutes = 0,
    FifteenMinutes = 1,
    ThirtyMinutes = 2,
    OneHour = 3,
    SixHours = 4,
    TwelveHours = 5,
    Daily = 6,
}

// Why a schedule edit was refused — presented in the active language by
// the host; values append only.
public enum RunScheduleRefusal
{
    TooMany = 0,
    NotFound = 1,
    Iterations = 2,
    Delay = 3,

    // Appended; the numbers above stay as stored.
    RequestOutOfPlan = 4,
}

// Where a step's accounting rests after one run.
public enum RunStepOutcome
{
    Passed = 0,
    Failed = 1,
    Error = 2,
    Interrupted = 3,
}

// The report formats.
public enum RunReportFormat
{
    Json = 0,
    JUnit = 1,
}
