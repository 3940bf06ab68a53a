/*
 * Serializes one finished run report to a caller-supplied stream in either of two formats, each a
 * single forward pass over the report's steps. The JSON path writes the run flags and totals, then
 * one object per step through a buffering Utf8JsonWriter, using WriteChecks for each step's check
 * arrays and flushing whenever buffered bytes reach FlushedPast. The JUnit path walks the report's
 * iteration groups, writing one suite per group with counts recomputed from that group's steps,
 * its properties via WritePropertiesAsync and each step via WriteCaseAsync. Number and Seconds
 * give both paths culture-independent numeric text.
 */
namespace SylaZa.Infrastructure.Runs;

using System;
using System.Buffers;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using SylaZa.Application.Runs;
using SylaZa.Domain.Runs;

/// <summary>The run-report file formats: <c>RunReportWriter</c> serializes one collected <see cref="RunReport"/> to a stream.</summary>
/// <remarks>The JSON document follows <c>specs/run-report.schema.json</c>, matching the <c>--report</c> flag, and the
/// JUnit document is the Maven surefire / Jenkins shape, written with the streaming <see cref="XmlWriter"/>. Both use the
/// invariant culture, so the output is the same whatever the writing machine's locale.</remarks>
public sealed class RunReportWriter : IRunReportWriter
{
    /// <summary>The UTF-8 <c>BytesPending</c> watermark past which the writer flushes — a coarse backpressure point; a report is small.</summary>
    public const int FlushedPast = 16 * 1024;

    /// <summary>Writes <paramref name="report"/> as a JSON document following <c>specs/run-report.schema.json</c> — the <c>--report</c> flag's output.</summary>
    /// <param name="report">The report to serialize, verbatim.</param>
    /// <param name="destination">The stream the document is written to; the caller owns it and closes it.</param>
    /// <param name="cancellationToken">Aborts an in-flight flush.</param>
    /// <exception cref="ArgumentNullException"><paramref name="report"/> or <paramref name="destination"/> is <see langword="null"/>.</exception>
    public async Task WriteJsonAsync(RunReport report, Stream destination, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(report);
        ArgumentNullException.ThrowIfNull(destination);

        // The writer buffers its UTF-8 output, and only a flush moves bytes to the destination,
        // which is why flushes appear inside the loop and at the end.
        await using Utf8JsonWriter json = new(destination, new JsonWriterOptions { Indented = true });
        json.WriteStartObject();
        json.WriteString("started", report.Started);
        // A missing end time is written as an explicit null rather than omitted, so the ended key
        // is present in every document.
        if (report.Ended is DateTimeOffset at)
        {
            json.WriteString("ended", at);
        }
        else
        {
            json.WriteNull("ended");
        }

        json.WriteBoolean("interrupted", report.Interrupted);
        json.WriteStartObject("totals");
        json.WriteNumber("requests", report.Requests);
        json.WriteNumber("passed", report.Passed);
        json.WriteNumber("failed", report.Failed);
        json.WriteNumber("errors", report.Errors);
        // Math.Round defaults to round-half-to-even, so 12.5 ms becomes 12 and 13.5 ms becomes 14;
        // the value goes out as a whole-number double.
        json.WriteNumber("totalMilliseconds", Math.Round(report.TotalTime.TotalMilliseconds));
        json.WriteNumber("averageMilliseconds", Math.Round(report.AverageTime.TotalMilliseconds));
        json.WriteEndObject();
        json.WriteStartArray("steps");
        foreach (RunStep step in report.Steps)
        {
            json.WriteStartObject();
            json.WriteNumber("iteration", step.Iteration);
            json.WriteString("requestId", step.Request.Value);
            json.WriteString("name", step.Name);
            // Lowers the leading capital of the enum member name, so Failed becomes failed;
            // renaming an enum member therefore changes the JSON value.
            json.WriteString("outcome", JsonNamingPolicy.CamelCase.ConvertName(step.Outcome.ToString()));
            // The status and failure keys are left out entirely, not written as null, when the
            // step has none.
            if (step.StatusCode is int status)
            {
                json.WriteNumber("status", status);
            }

            if (step.Failure is not null)
            {
                json.WriteString("failure", step.Failure);
            }

            json.WriteNumber("durationMilliseconds", Math.Round(step.Duration.TotalMilliseconds));
            // Both check arrays are written even when empty, as [], unlike data, which is dropped
            // when it has no entries.
            WriteChecks(json, "assertions", step.Assertions);
            WriteChecks(json, "tests", step.Tests);
            if (step.Data.Count > 0)
            {
                json.WriteStartObject("data");
                foreach (var (name, value) in step.Data)
                {
                    json.WriteString(name, value);
                }

                json.WriteEndObject();
            }

            json.WriteEndObject();
            // Flushing between steps keeps the buffer from holding the whole report; the token can
            // abort only these flushes, not the in-memory writes.
            if (json.BytesPending >= FlushedPast)
            {
                await json.FlushAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        json.WriteEndArray();
        json.WriteEndObject();
        // Pushes whatever remains below the watermark, including the closing brackets, to the
        // destination.
        await json.FlushAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Writes <paramref name="report"/> as a JUnit document, the Maven surefire / Jenkins shape: one <c>testsuite</c> per
    /// source iteration, one <c>testcase</c> per step, a failed step carrying its folded messages in a <c>failure</c> element and an
    /// internal error a <c>error</c> one.</summary>
    /// <param name="report">The report to serialize, verbatim.</param>
    /// <param name="destination">The stream the document is written to; the caller owns it and closes it.</param>
    /// <param name="cancellationToken">Checked once the document has been written and flushed.</param>
    /// <exception cref="ArgumentNullException"><paramref name="report"/> or <paramref name="destination"/> is <see langword="null"/>.</exception>
    public async Task WriteJUnitAsync(RunReport report, Stream destination, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(report);
        ArgumentNullException.ThrowIfNull(destination);

        // Async must be true for the XmlWriter async methods to be usable; the encoding writes no
        // byte-order mark, and CloseOutput false leaves the caller's stream open when the writer
        // is disposed.
        XmlWriterSettings settings = new()
        {
            Async = true, Indent = true, Encoding = new System.Text.UTF8Encoding(false), CloseOutput = false
        };
        await using XmlWriter xml = XmlWriter.Create(destination, settings);
        await xml.WriteStartDocumentAsync().ConfigureAwait(false);
        await xml.WriteStartElementAsync(null, "testsuites", null).ConfigureAwait(false);
        await xml.WriteAttributeStringAsync(null, "name", null, "Renromex").ConfigureAwait(false);
        // Root totals come from the report's own counters, while each suite below recounts from
        // its own steps; the root carries no skipped attribute.
        await xml.WriteAttributeStringAsync(null, "tests", null, Number(report.Steps.Count)).ConfigureAwait(false);
        await xml.WriteAttributeStringAsync(null, "failures", null, Number(report.Failed)).ConfigureAwait(false);
        await xml.WriteAttributeStringAsync(null, "errors", null, Number(report.Errors)).ConfigureAwait(false);
        await xml.WriteAttributeStringAsync(null, "time", null, Seconds(report.TotalTime)).ConfigureAwait(false);
        foreach (IGrouping<int, RunStep> iteration in report.Iterations)
        {
            // Materialized once so the counts, the duration sum and cases[0] do not re-enumerate
            // the group; cases[0] also needs every group to hold at least one step.
            List<RunStep> cases = iteration.ToList();
            await xml.WriteStartElementAsync(null, "testsuite", null).ConfigureAwait(false);
            // Iteration keys are zero-based, so key 0 is named Iteration 1, matching the classname
            // WriteCaseAsync gives each of that group's steps.
            await xml.WriteAttributeStringAsync(
                null, "name", null, string.Create(CultureInfo.InvariantCulture, $"Iteration {iteration.Key + 1}"))
                .ConfigureAwait(false);
            await xml.WriteAttributeStringAsync(null, "tests", null, Number(cases.Count)).ConfigureAwait(false);
            await xml.WriteAttributeStringAsync(
                null, "failures", null, Number(cases.Count(step => step.Outcome == RunStepOutcome.Failed)))
                .ConfigureAwait(false);
            await xml.WriteAttributeStringAsync(
                null, "errors", null, Number(cases.Count(step => step.Outcome == RunStepOutcome.Error)))
                .ConfigureAwait(false);
            // Interrupted steps are the ones counted as skipped, matching the skipped element
            // WriteCaseAsync writes for them.
            await xml.WriteAttributeStringAsync(
                    null, "skipped", null, Number(cases.Count(step => step.Outcome == RunStepOutcome.Interrupted)))
                .ConfigureAwait(false);
            // Suite time sums the step durations, e.g. 250 ms and 1250 ms give 1.500, so it need
            // not equal the report's total time.
            await xml.WriteAttributeStringAsync(null, "time", null, Seconds(cases.Aggregate(TimeSpan.Zero, (total, step) => total + step.Duration))).ConfigureAwait(false);
            // Every suite gets the same timestamp: the report start converted to UTC, with no
            // fractional seconds or zone suffix.
            await xml.WriteAttributeStringAsync(null, "timestamp", null, report.Started.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)).ConfigureAwait(false);
            // Suite properties are taken from the first step's data only.
            await WritePropertiesAsync(xml, cases[0].Data).ConfigureAwait(false);
            foreach (RunStep step in cases)
            {
                await WriteCaseAsync(xml, step).ConfigureAwait(false);
            }

            await xml.WriteEndElementAsync().ConfigureAwait(false);
        }

        await xml.WriteEndElementAsync().ConfigureAwait(false);
        await xml.WriteEndDocumentAsync().ConfigureAwait(false);
        await xml.FlushAsync().ConfigureAwait(false);
        // Cancellation is checked only here, after the whole document is written and flushed, so a
        // cancelled token still leaves a complete document before the exception.
        cancellationToken.ThrowIfCancellationRequested();
    }

    private static async Task WritePropertiesAsync(
        XmlWriter xml, IReadOnlyList<KeyValuePair<string, string>> data)
    {
        // No data means no properties element at all rather than an empty one.
        if (data.Count == 0)
        {
            return;
        }

        await xml.WriteStartElementAsync(null, "properties", null).ConfigureAwait(false);
        foreach (var (name, value) in data)
        {
            await xml.WriteStartElementAsync(null, "property", null).ConfigureAwait(false);
            await xml.WriteAttributeStringAsync(null, "name", null, name).ConfigureAwait(false);
            await xml.WriteAttributeStringAsync(null, "value", null, value).ConfigureAwait(false);
            await xml.WriteEndElementAsync().ConfigureAwait(false);
        }

        await xml.WriteEndElementAsync().ConfigureAwait(false);
    }

    private static async Task WriteCaseAsync(XmlWriter xml, RunStep step)
    {
        await xml.WriteStartElementAsync(null, "testcase", null).ConfigureAwait(false);
        await xml.WriteAttributeStringAsync(null, "name", null, step.Name).ConfigureAwait(false);
        await xml.WriteAttributeStringAsync(
            null, "classname", null, string.Create(CultureInfo.InvariantCulture, $"Iteration {step.Iteration + 1}"))
            .ConfigureAwait(false);
        // Assertions and tests are counted together, e.g. 2 assertions and 3 tests give 5.
        await xml.WriteAttributeStringAsync(
            null, "assertions", null, Number(step.Assertions.Count + step.Tests.Count)).ConfigureAwait(false);
        await xml.WriteAttributeStringAsync(null, "time", null, Seconds(step.Duration)).ConfigureAwait(false);
        // An outcome with no case below, such as a passing step, leaves the testcase with no child
        // element.
        switch (step.Outcome)
        {
            case RunStepOutcome.Failed:
                IReadOnlyList<string> messages = step.FailureMessages;
                await xml.WriteStartElementAsync(null, "failure", null).ConfigureAwait(false);
                // The message attribute is the first failure message, or the step name when there
                // are none; the element text joins all messages with newlines and is empty when
                // there are none.
                await xml.WriteAttributeStringAsync(
                    null, "message", null, messages.Count > 0 ? messages[0] : step.Name).ConfigureAwait(false);
                await xml.WriteAttributeStringAsync(null, "type", null, "AssertionFailure").ConfigureAwait(false);
                await xml.WriteStringAsync(string.Join('\n', messages)).ConfigureAwait(false);
                await xml.WriteEndElementAsync().ConfigureAwait(false);
                break;

            case RunStepOutcome.Error:
                // An error carries its text only in the message attribute, empty when the step has
                // no failure text, and has no body.
                await xml.WriteStartElementAsync(null, "error", null).ConfigureAwait(false);
                await xml.WriteAttributeStringAsync(
                    null, "message", null, step.Failure ?? string.Empty).ConfigureAwait(false);
                await xml.WriteAttributeStringAsync(null, "type", null, "SendFailure").ConfigureAwait(false);
                await xml.WriteEndElementAsync().ConfigureAwait(false);
                break;

            case RunStepOutcome.Interrupted:
                await xml.WriteStartElementAsync(null, "skipped", null).ConfigureAwait(false);
                await xml.WriteAttributeStringAsync(null, "message", null, "Interrupted").ConfigureAwait(false);
                await xml.WriteEndElementAsync().ConfigureAwait(false);
                break;
        }

        await xml.WriteEndElementAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Writes one named array of check objects; message is omitted when null, and an empty list
    /// yields an empty array.
    /// </summary>
    private static void WriteChecks(Utf8JsonWriter json, string name, IReadOnlyList<RunCheck> checks)
    {
        json.WriteStartArray(name);
        foreach (RunCheck check in checks)
        {
            json.WriteStartObject();
            json.WriteString("name", check.Name);
            json.WriteBoolean("passed", check.Passed);
            if (check.Message is not null)
            {
                json.WriteString("message", check.Message);
            }

            json.WriteEndObject();
        }

        json.WriteEndArray();
    }

    private static string Number(int value) => value.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Always three decimals, e.g. 1500 ms becomes 1.500 and 42 ms becomes 0.042.
    /// </summary>
    private static string Seconds(TimeSpan time) => time.TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture);
}
