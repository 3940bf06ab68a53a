using System.Globalization;
using System.Text.RegularExpressions;
using SylaZa.Contracts.Assertions;
using SylaZa.Contracts.Runs;
using SylaZa.Contracts.Scripts;
using SylaZa.Contracts.Sending;
using SylaZa.Domain.Requests;
using SylaZa.Domain.Runs;

namespace SylaZa.Application.Runs;

/// <summary>
/// Sits a reported step into the domain: the facts of the exchange land here, the rest as displayable
/// strings the run's history keeps to show.
/// </summary>
internal static partial class RunTranslation
{
    /// <summary>The pairing one reported step stands for, its tests and its assertions as names as told.</summary>
    public static RunStep ToDomain(RunStepResult step) => new()
    {
        Iteration = step.Iteration,
        Request = new RequestId(step.RequestId),
        Name = step.Name,
        Outcome = step.Outcome switch
        {
            Contracts.Runs.RunStepOutcome.Passed => Domain.Runs.RunStepOutcome.Passed,
            Contracts.Runs.RunStepOutcome.Failed => Domain.Runs.RunStepOutcome.Failed,
            Contracts.Runs.RunStepOutcome.Error => Domain.Runs.RunStepOutcome.Error,
            _ => Domain.Runs.RunStepOutcome.Interrupted,
        },
        StatusCode = step.Answer.Response?.StatusCode,
        Failure = step.Answer.Response is null ? FailureOf(step.Answer) : null,
        Duration = step.Duration,
        Assertions =
        [
            .. (step.Answer.Response?.Assertions ?? []).Select(CheckOf),
        ],
        Tests =
        [
            .. (step.Answer.Response?.Tests ?? []).Select(CheckOf),
        ],
        Data = step.Data,
    };

    /// <summary>The check one assertion stands for, its subject, selector and expectation worded as told.</summary>
    private static RunCheck CheckOf(AssertionOutcome outcome)
    {
        // The name joins subject, selector, comparison and expectation, leaving out blank parts,
        // so "Status equal 200" carries no doubled spaces.
        AssertionDraft assertion = outcome.Assertion;
        RunCheck check = new()
        {
            Name = string.Join(' ',
                new[]
                {
                    SubjectOf(assertion.Subject),
                    assertion.Selector,
                    Words(assertion.Comparison.ToString()),
                    assertion.Expected,
                }.Where(part => !string.IsNullOrWhiteSpace(part))),
            Passed = outcome.Passed,
        };

        // A passed check keeps no message; a failed one prefers the reported message, then the
        // worded reason, then what was actually got, with "got nothing" when even that is absent.
        check.Message = outcome.Passed
            ? null
            : (outcome.Message is { Length: > 0 } message
                ? message
                : (outcome.Reason is { } reason
                    ? Words(reason.ToString())
                    : (outcome.Actual is null ? "got nothing" : $"got {outcome.Actual}")));

        return check;
    }

    /// <summary>The check one test stands for, an error of the script as a check of its own so the failure shows it.</summary>
    private static RunCheck CheckOf(ScriptTestOutcome test)
    {
        // A script error with no test name still gets a name, so the history never shows a
        // nameless failed check.
        RunCheck check = new()
        {
            Name = test.ScriptError && string.IsNullOrEmpty(test.Name) ? "Script error" : test.Name,
            Passed = test.Passed,
        };

        ScriptProblem? problem = test.Problem;
        // The line is formatted with the invariant culture, so the number reads the same whatever
        // the machine's locale.
        check.Message = problem is null
            ? null
            : (problem.Line is { } line
                ? string.Create(CultureInfo.InvariantCulture, $"{problem.Message} (line {line})")
                : problem.Message);

        return check;
    }

    /// <summary>The reason a request was not sent, as a step of a run tells it.</summary>
    private static string FailureOf(SendAnswer? answer) => answer switch
    {
        { Failure: { } failure } => string.Join(' ',
            new[] { failure.Reason.ToString(), failure.Host, failure.Message ?? failure.Detail }
                .Where(part => !string.IsNullOrWhiteSpace(part))),
        { Refusal: { } refusal } => $"Address {Words(refusal.ToString())}",
        { Script: { } script } => $"Script error: {script.Problem.Message}",
        { Variables: not null } => "Variables not replaced",
        { InvalidMethod: true } => "Invalid method",
        { InvalidHeaderName: { } name } => $"Invalid header name {name}",
        { BodyTooLarge: true } => "Body too large",
        { File: { } refusal } => $"File refused {refusal.Path}",
        { EmptyPathParameter: { } name } => $"Path parameter without value {name}",
        _ => "Not sent",
    };

    /// <summary>
    /// Any subject not listed falls back on the response time, so a new subject would be worded as
    /// time until it is added here.
    /// </summary>
    private static string SubjectOf(AssertionSubject subject) => subject switch
    {
        AssertionSubject.Status => "Status",
        AssertionSubject.Header => "Header",
        AssertionSubject.JsonBody => "JSON body",
        AssertionSubject.JsonSchema => "JSON Schema",
        AssertionSubject.XmlBody => "XML body",
        AssertionSubject.TextBody => "Text body",
        _ => "Time (ms)",
    };

    /// <summary>
    /// Each capital gets a space before it, then the leading space is trimmed and all is lowered,
    /// so "DelayOutOfRange" becomes "delay out of range".
    /// </summary>
    private static string Words(string name) => Capitals().Replace(name, " $1").Trim().ToLowerInvariant();

    /// <summary>A capital starting a word, so an enumeration's name is worded as told.</summary>
    [GeneratedRegex("([A-Z])")]
    private static partial Regex Capitals();
}
