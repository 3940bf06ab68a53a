using System;
using System.Collections.Generic;
using System.Linq;
using SylaZa.Domain.Requests;

namespace SylaZa.Domain.Runs;

/// <summary>
/// Где расположен declaration для RunStep?:
/// - в зависимости от типа: RunStep — sealed record, означает Value Object.
/// - соглашение о коде: Значимый объект в предметной области.
/// - её роль в приложении: результат одного прогона запроса: исход, код, длительность и отчёт раннера.
/// - суть темы/значимость: Чем закончился прогон — и откуда об этом известно.
/// </summary>
public sealed record RunStep
{
    public required int Iteration { get; init; }

    public required RequestId Request { get; init; }

    public required string Name { get; init; }

    public required RunStepOutcome Outcome { get; init; }

    /// <summary>
    /// Null when no status code was recorded for the step; Failure is likewise null when it holds
    /// no text.
    /// </summary>
    public int? StatusCode { get; init; }

    public string? Failure { get; init; }

    public required TimeSpan Duration { get; init; }

    public IReadOnlyList<RunCheck> Assertions { get; init; } = Array.Empty<RunCheck>();

    public IReadOnlyList<RunCheck> Tests { get; init; } = Array.Empty<RunCheck>();

    public IReadOnlyList<KeyValuePair<string, string>> Data { get; init; } = Array.Empty<KeyValuePair<string, string>>();

    /// <summary>
    /// Описания проваленных проверок и тестов: имя и, если есть, текст сообщения.
    /// </summary>
    public IReadOnlyList<string> FailureMessages
    {
        get
        {
            // Assertions come before Tests, each kept in its own order; passed checks add no
            // entry, so all passing gives an empty list.
            return
            [
                .. this.Assertions.Concat(this.Tests)
                    .Where(check => !check.Passed)
                    .Select(check =>
                    {
                        var message = check.Message;
                        // A null or empty message leaves only the name, e.g. "status" rather than
                        // "status: ", so no dangling separator appears.
                        return !string.IsNullOrEmpty(message) ? check.Name + ": " + message : check.Name;
                    })
            ];
        }
    }
}
