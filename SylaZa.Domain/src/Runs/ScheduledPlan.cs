using System.Collections.Generic;
using Jalronor.Sdk.Domain;
using SylaZa.Domain.Requests;

namespace SylaZa.Domain.Runs;

/// <summary>
/// Где расположен declaration для ScheduledPlan?:
/// - в зависимости от типа: ScheduledPlan — sealed record, означает Value Object.
/// - соглашение о коде: Значимый объект в предметной области.
/// - её роль в приложении: неизменяемый план запуска: проверяемый набор, итерации, данные, паузы.
/// - суть темы/значимость: План сам решает, можно ли его запустить.
/// </summary>
public sealed record ScheduledPlan
{
    /// <summary>
    /// Пустой план: выполнить всё за одну итерацию.
    /// </summary>
    public static ScheduledPlan Whole { get; } = new();

    /// <summary>
    /// Идентификаторы запросов, исключённых из запуска.
    /// Пустой набор означает запуск всего проекта.
    /// </summary>
    public System.Collections.Generic.IReadOnlySet<RequestId> Unchecked { get; init; } = new System.Collections.Generic.HashSet<RequestId>();

    /// <summary>
    /// Количество прогонов коллекции. От 1 до 100.
    /// </summary>
    public int Iterations { get; init; } = 1;

    /// <summary>
    /// Путь к файлу данных итераций; null, если данные не подключены.
    /// </summary>
    public string? DataFile { get; init; }

    /// <summary>
    /// Пауза между запросами; от нуля до <see cref="RunPlan.MaximumDelay"/>.
    /// </summary>
    public System.TimeSpan Delay { get; init; } = System.TimeSpan.Zero;

    /// <summary>
    /// Остановиться на первом проваленном шаге вместо продолжения.
    /// </summary>
    public bool StopOnFirstFailure { get; init; }

    /// <summary>
    /// Объясняет, почему план нельзя выполнить; null, если можно.
    /// </summary>
    public Jalronor.Sdk.Domain.Error? Refusal()
    {
        // Iterations is checked before Delay, so a plan with both values out of range reports only
        // the iteration error.
        if (this.Iterations is < RunPlan.MinimumIterations or > RunPlan.MaximumIterations)
        {
            return RunErrors.IterationsOutOfRange;
        }

        // Both ends are inclusive: zero delay and exactly RunPlan.MaximumDelay are accepted; only
        // a negative pause or a longer one is refused.
        if (this.Delay < System.TimeSpan.Zero || this.Delay > RunPlan.MaximumDelay)
        {
            return RunErrors.DelayOutOfRange;
        }

        // Null means the plan may run; Unchecked and DataFile are not checked here, so an empty
        // set or a null file never blocks a run.
        return null;
    }
}
