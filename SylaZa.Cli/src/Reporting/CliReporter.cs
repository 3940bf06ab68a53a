/*
 * Turns step results and a final run report into readable console text, localizing every label and
 * message through the injected string localizer. A caller calls Step once per finished step, in
 * order, and then calls Summary once. Step remembers the last iteration it printed a heading for,
 * so a heading appears only when the iteration changes. Each step line shows a glyph, the method
 * and the name, then either the response status code or a localized failure reason, then the
 * duration. Failing checks follow, and request and response detail is added when a sent entry is
 * passed. ANSI colour codes wrap text only when colour is on.
 */
using System.Globalization;
using SylaZa.Application.Runs;
using SylaZa.Contracts.Runs;
using SylaZa.Contracts.Scripts;
using SylaZa.Contracts.Sending;
using SylaZa.Contracts.History;
using SylaZa.Domain.Runs;
using RunStepOutcome = SylaZa.Contracts.Runs.RunStepOutcome;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Microsoft.Extensions.Localization;

namespace SylaZa.Cli.Reporting;

/// <summary>Writes run progress using CLI-owned <c>RenromexCommandLine</c> resources.</summary>
internal sealed class CliReporter
{
    const string Passed = "✓";
    const string Failed = "✗";
    const string Interrupted = "■";
    const string Indent = "    ";
    readonly TextWriter _output;
    readonly IStringLocalizer<RenromexCommandLine> _text;
    readonly bool _color;
    /// <summary>
    /// Iteration of the last heading printed. It stays null until the first heading, so the first
    /// step of a multi-iteration run always gets one.
    /// </summary>
    int? _iteration;

    public CliReporter(TextWriter output, IStringLocalizer<RenromexCommandLine> text, bool color)
    {
        _output = output;
        _text = text;
        _color = color;
    }

    public void Step(RunStepResult step, int iterations, SentEntry? sent)
    {
        // A single-iteration run never prints a heading. The iteration is shown one-based, so
        // zero-based iteration 0 of 3 prints as 1 of 3.
        if ((iterations > 1) && (_iteration != step.Iteration))
        {
            _iteration = step.Iteration;
            _output.WriteLine();
            _output.WriteLine(_text["Cli_Report_Iteration", step.Iteration + 1, iterations].Value);
        }
        RunStep report = RunSteps.Reported(step);
        (string status, string code) = step.Outcome switch
        {
            RunStepOutcome.Passed => (Passed, "32"),
            RunStepOutcome.Interrupted => (Interrupted, "33"),
            _ => (Failed, "31")
        };
        // A status code from the reported step wins even when the step failed, for example 500
        // with a failing assertion. Only when there is no status code does the line fall back to
        // the interrupted text or to the failure reason.
        string outcome = report.StatusCode is { } code2
            ? code2.ToString(CultureInfo.InvariantCulture)
            : step.Outcome is RunStepOutcome.Interrupted
                ? _text["Cli_Report_Interrupted"].Value : FailureOf(step.Answer);
        _output.WriteLine(Colored(status, code) + " " + step.Method.Name + " " + step.Name + "  " + outcome + "  " + Milliseconds(step.Duration));
        // Assertions are listed before tests, passing checks are left out, and a message is
        // appended only when it is non-empty.
        foreach (RunCheck check in report.Assertions.Concat(report.Tests).Where(c => !c.Passed))
        {
            _output.WriteLine(Indent + Colored(Failed, "31") + " " + check.Name + (check.Message is { Length: > 0 } message ? ": " + message : string.Empty));
        }
        if (sent is not null) Verbose(step, sent);
    }

    public void Summary(RunReport report)
    {
        ArgumentNullException.ThrowIfNull(report);
        _output.WriteLine();
        if (report.Interrupted)
        {
            _output.WriteLine(Colored(_text["Cli_Report_RunInterrupted"].Value, "33"));
        }
        (string Label, string Value)[] rows =
        [
            (_text["Cli_Summary_Requests"], Count(report.Requests)),
            (_text["Cli_Summary_Passed"], Count(report.Passed)),
            (_text["Cli_Summary_Failed"], Count(report.Failed)),
            (_text["Cli_Summary_Errors"], Count(report.Errors)),
            (_text["Cli_Summary_TotalTime"], Milliseconds(report.TotalTime)),
            (_text["Cli_Summary_AverageTime"], Milliseconds(report.AverageTime))
        ];
        int labelWidth = rows.Max(row => row.Label.Length);
        int valueWidth = rows.Max(row => row.Value.Length);
        // Each dash run is two wider than its column, to cover the single space on either side of
        // the cell text. For example, labels up to 8 characters and values up to 5 give runs of 10
        // and 7 dashes.
        _output.WriteLine("┌" + new string('─', labelWidth + 2) + "┬" + new string('─', valueWidth + 2) + "┐");
        foreach ((string label, string value) in rows)
        {
            // Labels are padded on the right and values on the left, so numbers line up on their
            // right edge.
            _output.WriteLine("│ " + label.PadRight(labelWidth) + " │ " + value.PadLeft(valueWidth) + " │");
        }
        _output.WriteLine("└" + new string('─', labelWidth + 2) + "┴" + new string('─', valueWidth + 2) + "┘");
    }

    void Verbose(RunStepResult step, SentEntry sent)
    {
        _output.WriteLine(Indent + "→ " + sent.Summary.Method.Name + " " + sent.Summary.Address);
        // The request line is always printed, but the response block appears only when the answer
        // carries a response.
        if (step.Answer.Response is { } response)
        {
            _output.WriteLine(Indent + "← " + response.StatusCode + " " + response.ReasonPhrase);
            foreach (ResponseHeader header in response.Headers)
            {
                _output.WriteLine(Indent + "  " + header.Name + ": " + header.Value);
            }
            if (response.BodyText is { Length: > 0 } body)
            {
                // The body is split on LF and each line has a trailing CR trimmed, so CRLF bodies
                // print no stray carriage returns. Body lines are indented deeper than headers.
                foreach (string line in body.Split('\n')) _output.WriteLine("      " + line.TrimEnd('\r'));
            }
            foreach (ScriptConsoleLine line in response.Console)
            {
                _output.WriteLine(Indent + _text["Cli_Report_Console"].Value + " " + line.Text);
            }
        }
    }

    /// <summary>
    /// Fields are checked in a fixed order and only the first one present is reported, so a
    /// transport failure takes precedence over a refusal, a script problem and the rest. A null
    /// answer, or one with none of these set, yields the generic not-sent text.
    /// </summary>
    string FailureOf(SendAnswer answer)
    {
        if (answer is not null)
        {
            if (answer.Failure is { } failure) return FailureOf(failure);
            // The resource key is built by appending the refusal value's string form to a fixed
            // prefix.
            if (answer.Refusal is { } refusal) return _text["Cli_StepFailure_Address_" + refusal];
            if (answer.Script is { } script) return _text["Cli_StepFailure_Script", script.Problem.Message];
            if (answer.Variables is { } variables) return _text["Cli_StepFailure_Variables", string.Join(", ", variables.Names)];
            if (answer.InvalidMethod) return _text["Cli_StepFailure_InvalidMethod"];
            if (answer.InvalidHeaderName is { } headerName) return _text["Cli_StepFailure_InvalidHeaderName", headerName];
            if (answer.BodyTooLarge) return _text["Cli_StepFailure_BodyTooLarge"];
            if (answer.File is { } file) return _text["Cli_StepFailure_File", file.Path];
            if (answer.EmptyPathParameter is { } name) return _text["Cli_StepFailure_EmptyPathParameter", name];
        }
        return _text["Cli_StepFailure_NotSent"];
    }

    /// <summary>
    /// A null host or detail becomes empty, and trailing dots and spaces are trimmed from the
    /// detail so it reads inside a sentence: "handshake failed." becomes "handshake failed". A
    /// missing port prints as 0, and a missing refusal kind selects the Unreadable key. A redirect
    /// failure with no known limit falls through to the general message, or to the no-response text
    /// when that message is empty.
    /// </summary>
    string FailureOf(FailedAnswer failure)
    {
        string host = failure.Host ?? string.Empty;
        string detail = (failure.Detail ?? string.Empty).TrimEnd('.', ' ');
        return failure.Reason switch
        {
            SendFailureReason.HostNotFound => _text["Cli_StepFailure_HostNotFound", host],
            SendFailureReason.ConnectionRefused => _text["Cli_StepFailure_ConnectionRefused", host, failure.Port ?? 0],
            SendFailureReason.TlsRejected => _text["Cli_StepFailure_TlsRejected", host, detail],
            SendFailureReason.Certificate when failure.RootUntrusted =>
                _text["Cli_StepFailure_Certificate_RootUntrusted", host],
            SendFailureReason.Certificate => _text["Cli_StepFailure_Certificate", host, detail],
            SendFailureReason.TimedOut => _text["Cli_StepFailure_TimedOut", Seconds(failure.After)],
            SendFailureReason.Stalled => _text["Cli_StepFailure_Stalled", Seconds(failure.After)],
            SendFailureReason.Cancelled => _text["Cli_StepFailure_Cancelled"],
            SendFailureReason.ClientCertificate => _text[
                "Cli_StepFailure_ClientCertificate_" + (failure.ClientCertificateRefusal ?? TlsMaterialRefusal.Unreadable),
                failure.File ?? string.Empty],
            SendFailureReason.Authority => _text[
                "Cli_StepFailure_Authority_" + (failure.AuthorityRefusal ?? TlsMaterialRefusal.Unreadable),
                failure.File ?? string.Empty],
            SendFailureReason.TooManyRedirects when failure.RedirectLimit is { } limit =>
                _text["Cli_StepFailure_TooManyRedirects", limit],
            _ when failure.Message is { Length: > 0 } message => _text["Cli_StepFailure_Other", message],
            _ => _text["Cli_StepFailure_NoResponse"]
        };
    }

    /// <summary>
    /// A null time counts as zero, and "0.#" keeps at most one decimal, so 1.5 s prints as "1.5"
    /// and 2 s as "2".
    /// </summary>
    static string Seconds(TimeSpan? time)
        => (time ?? TimeSpan.Zero).TotalSeconds.ToString("0.#", CultureInfo.CurrentCulture);

    /// <summary>
    /// The codes used above are 32 green, 31 red and 33 yellow, and code 0 resets the style
    /// afterwards.
    /// </summary>
    string Colored(string text, string code) => _color ? "\x1b[" + code + "m" + text + "\x1b[0m" : text;

    static string Count(int count) => count.ToString("N0", CultureInfo.CurrentCulture);

    /// <summary>
    /// The value is rounded to whole milliseconds and group-separated before going into the
    /// localized unit text, so 1234.6 ms becomes "1,235" under an en-US culture.
    /// </summary>
    string Milliseconds(TimeSpan time)
        => _text["Cli_Report_Milliseconds", Math.Round(time.TotalMilliseconds).ToString("N0", CultureInfo.CurrentCulture)].Value;
}
