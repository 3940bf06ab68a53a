namespace Jalronor.Sdk.Application.Telemetry;

/// <summary>
/// The dispatcher's observability surface. The definitions live in Application —
/// the one layer every command, query, and stream already runs through — and every
/// host reports through them: a <c>DispatchTrace</c>-wrapped handler span carries
/// the <c>jalronor.dispatch.*</c> tags, and the <c>jalronor.commands.*</c> instruments
/// count by command type. Kind grammar (docs/OBSERVABILITY.md): <see cref="Command"/>
/// is the commands meter, <see cref="Query"/> and <see cref="Stream"/> are the queries
/// meter.
/// </summary>
public static class ApplicationTelemetry
{
    /// <summary>The dispatcher activity source; every span carries <c>jalronor.dispatch.*</c> tags.</summary>
    public const string SourceName = "Jalronor.Sdk.Application";

    /// <summary>The dispatcher meter; its <c>jalronor.commands.*</c> instruments count by command type.</summary>
    public const string MeterName = "Jalronor.Sdk.Application";

    /// <summary>
    /// Values are Command, Query or Stream below; the kind decides which meter counts the request.
    /// </summary>
    public const string KindTag = "jalronor.dispatch.kind";
    /// <summary>
    /// The request type, keyed per command type.
    /// </summary>
    public const string RequestTag = "jalronor.dispatch.request";
    /// <summary>
    /// The number of items a stream yielded.
    /// </summary>
    public const string ItemsTag = "jalronor.dispatch.items";

    /// <summary>Set only on stream spans: the sanitized error.type of the terminal failure, omitted when the stream completed or was cancelled.</summary>
    public const string OutcomeTag = "jalronor.dispatch.outcome";

    /// <summary>The OTel error.type — on the span and on the failed-request counter.</summary>
    public const string ErrorTag = "error.type";

    /// <summary>Requests SUCCEEDED, by command type (<see cref="KindTag"/> picks the meter).</summary>
    public const string DispatchedInstrument = "jalronor.commands.dispatched";

    /// <summary>Requests ENDED IN FAILURE — the terminal exception of the pipeline, or of a stream until its first yield — by command type. Tagged <see cref="ErrorTag"/>. Cancellation isn't a failure.</summary>
    public const string FailedInstrument = "jalronor.commands.failed";

    /// <summary>Request duration in ms by command type; unmatched against the counters above, cancelled units of work.</summary>
    public const string DurationInstrument = "jalronor.commands.duration";

    /// <summary>
    /// Outcome values; cancellation is kept apart from failure so it never counts toward the failed
    /// counter.
    /// </summary>
    public const string Succeeded = "succeeded";
    public const string Failed = "failed";
    public const string Cancelled = "cancelled";

    /// <summary>
    /// Kind values for KindTag; Query and Stream share the queries meter.
    /// </summary>
    public const string Command = "command";
    public const string Query = "query";
    public const string Stream = "stream";
}
