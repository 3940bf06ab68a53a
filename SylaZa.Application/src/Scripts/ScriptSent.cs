using System.Collections.Generic;
using SylaZa.Contracts.Scripts;
using SylaZa.Domain.Sending;

namespace SylaZa.Application.Scripts;

/// <summary>
/// A block's send, however the script's <c>renromex.send</c> came out:
/// the call's accepted line and response (answered), a transport or
/// timeout that was translated (failed), or the send's own refusal
/// carried through (refused).  Secrets travel with the reply.
/// </summary>
internal sealed record ScriptSent
{
    /// <summary>
    /// Set only by Answered; Failed and Refused leave it null, so a non-null response marks an
    /// answered send.
    /// </summary>
    public ReceivedResponse? Response { get; init; }

    /// <summary>
    /// Null only for an answered send; Failed always sets "SendFailed", Refused carries the
    /// caller's code.
    /// </summary>
    public string? Refusal { get; init; }

    public string Subject { get; init; } = string.Empty;

    public string? Message { get; init; }

    public ScriptSentRequest? Line { get; init; }

    /// <summary>
    /// Only Answered fills this; Failed and Refused keep the empty list.
    /// </summary>
    public IReadOnlyList<string> Secrets { get; init; } = [];

    public static ScriptSent Answered(
        ReceivedResponse response,
        ScriptSentRequest line,
        IReadOnlyList<string>? secrets = null) =>
        new() { Response = response, Line = line, Secrets = secrets ?? [] };

    /// <summary>
    /// Falls back to the failure's reason when it has no message, for both the subject and the
    /// message.
    /// </summary>
    public static ScriptSent Failed(SendFailure failure, ScriptSentRequest line) =>
        new()
        {
            Refusal = "SendFailed",
            Subject = ScriptSending.FailureText(
                failure.Kind.ToString(), failure.Host, failure.Port,
                failure.Message ?? failure.Reason),
            Message = ScriptSending.FailureMessage(
                failure.Kind.ToString(), failure.Host, failure.Port,
                failure.Message ?? failure.Reason),
            Line = line with
            {
                Failure = Sending.FailureTranslation.ToContract(failure),
            },
        };

    /// <summary>
    /// A null line stays null; otherwise its copy carries the refusal as a script problem.
    /// </summary>
    public static ScriptSent Refused(string refusal, string subject,
        ScriptSentRequest? line = null) =>
        new()
        {
            Refusal = refusal,
            Subject = subject,
            Line = line is null
                ? null
                : line with { Refusal = ScriptProblems.Of(null, null, refusal, subject) },
        };
}
