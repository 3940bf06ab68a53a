using System.Diagnostics;
using System.Diagnostics.Metrics;
using System.Runtime.CompilerServices;

namespace Jalronor.Sdk.Application.Telemetry;

/// <summary>
/// Wraps one dispatch in a span of <see cref="ApplicationTelemetry.SourceName"/> and counts it on the
/// <see cref="ApplicationTelemetry.MeterName"/> instruments. A cancellation, or the scope ending, is
/// never counted as a failure.
/// </summary>
internal static class DispatchTrace
{
    private static readonly ActivitySource Source = new(ApplicationTelemetry.SourceName);
    private static readonly Meter Meter = new(ApplicationTelemetry.MeterName);
    private static readonly Counter<long> Dispatched = Meter.CreateCounter<long>(ApplicationTelemetry.DispatchedInstrument);
    private static readonly Counter<long> Failed = Meter.CreateCounter<long>(ApplicationTelemetry.FailedInstrument);
    private static readonly Histogram<double> Duration = Meter.CreateHistogram<double>(ApplicationTelemetry.DurationInstrument, "ms");

    public static async Task TrackAsync(string kind, Type request, Func<Task> dispatch, CancellationToken ended)
    {
        await TrackAsync<bool>(kind, request, async () =>
        {
            await dispatch().ConfigureAwait(false);
            return true;
        }, ended).ConfigureAwait(false);
    }

    public static async Task<T> TrackAsync<T>(string kind, Type request, Func<Task<T>> dispatch, CancellationToken ended)
    {
        using Activity? span = Start(kind, request);
        long started = Stopwatch.GetTimestamp();
        try
        {
            T response = await dispatch().ConfigureAwait(false);
            End(span, kind, request, started, ApplicationTelemetry.Succeeded, null);
            return response;
        }
        catch (Exception failure)
        {
            bool cancelled = failure is OperationCanceledException || ended.IsCancellationRequested;
            End(span, kind, request, started, cancelled ? ApplicationTelemetry.Cancelled : ApplicationTelemetry.Failed, cancelled ? null : failure);
            throw;
        }
    }

    public static async IAsyncEnumerable<T> TrackStream<T>(
        string kind,
        Type request,
        Func<CancellationToken, IAsyncEnumerable<T>> open,
        CancellationToken ended,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using Activity? span = Start(kind, request);
        long started = Stopwatch.GetTimestamp();
        long items = 0;
        string outcome = ApplicationTelemetry.Failed;
        Exception? failure = null;
        await using IAsyncEnumerator<T> enumerator = open(cancellationToken).GetAsyncEnumerator(cancellationToken);
        try
        {
            while (true)
            {
                try
                {
                    if (!await enumerator.MoveNextAsync().ConfigureAwait(false))
                    {
                        outcome = ApplicationTelemetry.Succeeded;
                        break;
                    }
                }
                catch (Exception thrown)
                {
                    bool cancelled = thrown is OperationCanceledException || ended.IsCancellationRequested;
                    outcome = cancelled ? ApplicationTelemetry.Cancelled : ApplicationTelemetry.Failed;
                    failure = cancelled ? null : thrown;
                    throw;
                }

                items++;
                yield return enumerator.Current;
            }
        }
        finally
        {
            if (outcome == ApplicationTelemetry.Failed && failure is null)
            {
                // The consumer stopped enumerating early: that is no failure.
                outcome = ApplicationTelemetry.Cancelled;
            }

            span?.SetTag(ApplicationTelemetry.ItemsTag, items);
            if (failure is not null)
            {
                span?.SetTag(ApplicationTelemetry.OutcomeTag, failure.GetType().FullName);
            }

            End(span, kind, request, started, outcome, failure);
        }
    }

    private static Activity? Start(string kind, Type request)
    {
        Activity? span = Source.StartActivity(request.Name);
        span?.SetTag(ApplicationTelemetry.KindTag, kind);
        span?.SetTag(ApplicationTelemetry.RequestTag, request.FullName);
        return span;
    }

    private static void End(Activity? span, string kind, Type request, long started, string outcome, Exception? failure)
    {
        var tags = new TagList
        {
            { ApplicationTelemetry.KindTag, kind },
            { ApplicationTelemetry.RequestTag, request.FullName },
        };
        Duration.Record(Stopwatch.GetElapsedTime(started).TotalMilliseconds, tags);
        if (outcome == ApplicationTelemetry.Succeeded)
        {
            Dispatched.Add(1, tags);
        }
        else if (failure is not null)
        {
            tags.Add(ApplicationTelemetry.ErrorTag, failure.GetType().FullName);
            Failed.Add(1, tags);
            span?.SetStatus(ActivityStatusCode.Error, failure.Message);
            span?.SetTag(ApplicationTelemetry.ErrorTag, failure.GetType().FullName);
        }
    }
}
