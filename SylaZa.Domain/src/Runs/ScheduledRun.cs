namespace SylaZa.Domain.Runs;

/// <summary>
/// Где расположен declaration для ScheduledRun?:
/// - в зависимости от типа: ScheduledRun — sealed record, означает Value Object.
/// - соглашение о коде: Значимый объект в предметной области.
/// - её роль в приложении: итог прохода: когда шёл, сколько запросов, чем окончился.
/// </summary>
public sealed record ScheduledRun
{
    public required System.DateTimeOffset Started { get; init; }

    public required System.DateTimeOffset Ended { get; init; }

    public required int Requests { get; init; }

    public required int Passed { get; init; }

    public required int Failed { get; init; }

    public required int Errors { get; init; }

    /// <summary>
    /// Nothing here ties Requests to Passed + Failed + Errors; the counts are stored as given.
    /// </summary>
    public bool Incomplete { get; init; }

    /// <summary>
    /// Удалось ли раннер хотя бы начать.
    /// Ложь означает неисправность раннера, а не прогон, где все проверки провалились.
    /// </summary>
    public bool Seen { get; init; }

    /// <summary>
    /// Прошел ли прогон полностью: всё выполнено и без проваленных шагов.
    /// </summary>
    public bool Succeeded
    {
        get
        {
            // Incomplete alone makes the run unsuccessful even with zero Failed and Errors, as
            // when it stopped early.
            return !this.Incomplete && this.Failed == 0 && this.Errors == 0;
        }
    }

    /// <summary>
    /// Шаги, не прошедшие проверку или упавшие по ошибке.
    /// </summary>
    public int NotPassed
    {
        get
        {
            // Passed is not part of this sum; with Failed 2 and Errors 1 the result is 3, whatever
            // Requests holds.
            return this.Failed + this.Errors;
        }
    }
}
